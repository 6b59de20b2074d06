namespace WLSBoostrapper.Service
{
    /// <summary>
    /// Download and extract finished delegate
    /// </summary>
    public delegate void DownloadAndExtractDelegate();

    /// <summary>
    /// Download finished delegate
    /// </summary>
    public delegate void DownloadDelegate();
}
