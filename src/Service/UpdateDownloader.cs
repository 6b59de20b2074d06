using System.Drawing;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using WLSBoostrapper.Helper;
using WLSBoostrapper.Interface;

namespace WLSBoostrapper.Service

{
    /// <summary>
    /// Update Downloader
    /// </summary>
    class UpdateDownloader : BaseDownloader, IDownloader
    {
        string DOWNLOADEDURL = "https://packages.example/downloads/lokalservis/BeldelixServer.zip";
        /// <summary>
        /// Hides the base FILENAME. This one is the zip name; base.FILENAME is the extract folder.
        /// </summary>
        string FILENAME = "BeldelixServer.zip";
        private bool isFinished = false;

        VersionHelper versHelper;
        /// <summary>
        /// Static, so it is built before the first UpdateDownloader and takes its progress position
        /// ahead of this instance.
        /// </summary>
        public static MySQLDownloader myDown = new MySQLDownloader();
        /// <summary>
        /// Download code
        /// </summary>
        public bool Download()
        {


            // Runs on a pool thread so the form stays responsive. Download returns false at once,
            // and completion is read through IsFinished.
            Task.Factory.StartNew(() =>
            {
                this.DownloadAndExtractEvent += UpdateDownloader_DownloadAndExtractEvent;
                processLabel.Text = "Güncelleme için hazırlanılıyor. Lütfen bekleyiniz.";
                //read when the update starts, not when it is made: BeldelixServerDownloader makes it before it installs
                versHelper = new VersionHelper(VersionHelper.VersionType.CodeVersion);

                // These services are stopped before any package is extracted and started again
                // only after all packages are in.
                ServiceHelper websocket = new ServiceHelper("Beldelix WebSocket");
                websocket.StopService();

                ServiceHelper apache = new ServiceHelper("Apache2.4");
                ServiceHelper nginx = new ServiceHelper("NginxService");

                // Only the web server of the recorded type is stopped and later started.
                if (versHelper.GetServerType() == "Apache")
                {
                    apache.StopService();

                }
                else
                {
                    nginx.StopService();
                }

                ServiceHelper mysql = new ServiceHelper("MySQL");
                mysql.StopService();

                if (versHelper.IsMajor())
                {
                    // base.FILENAME is swapped so extraction goes into the BeldelixServer folder,
                    // then restored.
                    var temp = base.FILENAME;
                    base.FILENAME = "BeldelixServer";
                    GetRemoteFiles(DOWNLOADEDURL, FILENAME);
                    while (!IsDownloadAndExtract) { }
                    IsDownloadAndExtract = false;
                    base.FILENAME = temp;
                    // Re-read so the minor loop starts from the version the full package left.
                    versHelper = new VersionHelper(VersionHelper.VersionType.CodeVersion);
                }



                // Local minor 2 and remote 5 fetch major.3, major.4 and major.5 in order.
                for (int i = versHelper.minorVer; i < versHelper.RminorVer; i++)
                {
                    string fileName = string.Format("{0}.{1}.zip", versHelper.RmajorVer, i + 1);
                    DOWNLOADEDURL = string.Format("https://packages.example/downloads/lokalservis/update/{0}", fileName);
                    var temp = base.FILENAME;
                    base.FILENAME = "BeldelixServer";
                    GetRemoteFiles(DOWNLOADEDURL, fileName);
                    while (!IsDownloadAndExtract) { }
                    IsDownloadAndExtract = false;
                    base.FILENAME = temp;
                }

                if (versHelper.GetServerType() == "Apache")
                {
                    processLabel.Text = "Apache servisi başlatılıyor. Lütfen bekleyiniz.";
                    apache.StartService();
                }
                else
                {
                    processLabel.Text = "Nginx servisi başlatılıyor. Lütfen bekleyiniz.";
                    nginx.StartService();
                }
                processLabel.Text = "MySQL servisi başlatılıyor. Lütfen bekleyiniz.";
                mysql.StartService();
                processLabel.Text = "WebSocket servisi başlatılıyor. Lütfen bekleyiniz";
                websocket.StartService();

                ServiceHelper sHelp = new ServiceHelper("wuauserv");
                sHelp.OffService();
                versHelper.SetVersion();
                // Runs on this same thread after the services are back, and blocks until the
                // database work ends.
                MySQLUpdateControl();
                ClearChromeCacheClean();
                processLabel.Text = "Beldelix Lokal güncellemesi tamamlandı.\nTarayıcı üzerinden http://localhost adresini yazarak ulaşabilirsiniz.";
                processLabel.ForeColor = Color.Blue;
                processLabel.Font = new Font("Microsoft Sans Serif",10F);
                // Set before the uninstall entry is written.
                isFinished = true;
                UninstallerHelper.CreateUninstallListIfNotExist("Beldelix Server");
            }
                );
            return false;

        }
        /// <summary>
        /// Checks download is finished
        /// </summary>
        /// <returns>True if finished</returns>
        public bool IsFinished()
        {
            return isFinished;
        }
        /// <summary>
        /// Checking download and extract
        /// </summary>
        void UpdateDownloader_DownloadAndExtractEvent()
        {

        }
        void ClearChromeCacheClean()
        {
            MessageBox.Show("Lütfen Chrome tarayıcısının önbelleğini(CTRL+SHİFT+DEL) temizleyin ve kapatıp tekrar açın.", "Uyarı!", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        void MySQLUpdateControl()
        {
            myDown.Download();
        }
    }
}
