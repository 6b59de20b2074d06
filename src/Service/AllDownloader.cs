using System.Windows.Forms;
using WLSBoostrapper.Interface;

namespace WLSBoostrapper.Service
{
    /// <summary>
    /// Downloads all packages
    /// </summary>
    public class AllDownloader : IDownloader
    {
        BeldelixServerDownloader wlD;
        BeldelixLocalServiceDownloader wlsD;
        /// <summary>
        /// Dwnloads all packages
        /// </summary>
        /// <returns>true if finished</returns>
        public bool Download()
        {
            wlD = new BeldelixServerDownloader();
            wlD.Download();
            wlsD = new BeldelixLocalServiceDownloader();
            wlsD.Download();
            // Returns false without waiting. Completion is read through IsFinished.
            return false;
        }

        /// <summary>
        ///Is All Downloader finished Check.
        /// </summary>
        /// <returns></returns>
        public bool IsFinished()
        {
            // Valid only after Download has created both downloaders.
            return wlD.IsDownloadAndExtract && wlsD.IsDownloadAndExtract;
        }
    }
}
