namespace WLSBoostrapper.Interface
{
    /// <summary>
    /// Downloader interface
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// Starts the download process
        /// </summary>
        bool Download();

        /// <summary>
        /// Is download process finished
        /// </summary>
        bool IsFinished();
    }
}
