using WLSBoostrapper.Interface;


namespace WLSBoostrapper.Service
{
    /// <summary>
    /// Downloader Manager
    /// </summary>
    class ManageDownloader
    {
        private readonly IDownloader iDown = null;

        public ManageDownloader(IDownloader _iDown)
        {
            iDown = _iDown;
        }
        /// <summary>
        /// Downloading Process Method
        /// </summary>
        public void Download()
        {
            // Runs whichever IDownloader was passed in and ignores its result.
            iDown.Download();
        }
    }
}
