/*
 * Installs the local web and database server package. Download first stops three services by name,
 * then starts the download through BaseDownloader with a completion handler attached. The handler
 * installs the 2015 and 2012 x86 Visual C++ runtimes when the registry uninstall list lacks their
 * exact display names. It then registers httpd and mysqld as Windows services, starts them, and
 * either hands over to a shared UpdateDownloader when a code version change is reported or writes
 * completion text to the status displays. IsFinished reads a flag set at the end of the handler.
 */
using Ionic.Zip;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using WLSBoostrapper.Helper;
using WLSBoostrapper.Interface;

namespace WLSBoostrapper.Service
{
    class BeldelixServerDownloader : BaseDownloader, IDownloader
    {
        #region [FIELD]
        private const string DOWNLOADEDURL = "https://downloads.example/lokalservis/BeldelixServer.zip";
        private const string FILENAME = "BeldelixServer.zip";
        #endregion

        #region [METHOD]
        /// <summary>
        /// Services are stopped before the download starts; the handler is attached on every call,
        /// so repeated calls run it more than once. The returned false carries no result.
        /// </summary>
        public bool Download()
        {
            //Close and remove services if exist
            CloseAndRemoveService();

            DownloadAndExtractEvent += BeldelixServerDownloader_DownloadAndExtractEvent;
            GetRemoteFiles(DOWNLOADEDURL, FILENAME);

            return false;
        }

        public bool IsFinished() 
        {
            return this.isFinished;
        }

        #endregion

        #region [EVENTS]
        private void BeldelixServerDownloader_DownloadAndExtractEvent()
        {

            // Both executables sit under the server folder at the root of the drive holding the
            // user profile, for example C:\ when the profile is on C:.
            var httpPath = string.Format("{0}{1}\\{2}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixServer", "Apache24\\bin\\httpd.exe");
            var mysqlPath = string.Format("{0}{1}\\{2}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixServer", "MySQL\\bin\\mysqld.exe");
            // Matches the exact display name including the build number, so a different build
            // counts as missing and the installer runs.
            bool isVCRedist2015NotExist = !CPPRedistControl("Microsoft Visual C++ 2015 Redistributable (x86) - 14.0.24212");
            // Remains an unstarted placeholder when the runtime is present; the wait below is
            // entered only when the installer was started.
            Process VCPlus2015 = new Process();
            if (isVCRedist2015NotExist)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Application.StartupPath + "\\vc_redist.x86.exe";
                startInfo.Arguments = "/install /passive /norestart";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                VCPlus2015 = Process.Start(startInfo);
                // DoEvents lets this text paint before the wait loop blocks the thread.
                processLabel.Text = "Microsoft Visual C++ Redistributable 2015 paketinin yüklenilmesi bekleniyor..";
                Application.DoEvents();
            }

            if (isVCRedist2015NotExist)
            {
                while (!VCPlus2015.HasExited) ;
            }

            bool isVCRedist2012NotExist = !CPPRedistControl("Microsoft Visual C++ 2012 Redistributable (x86) - 11.0.61030");
            Process VCPlus2012 = new Process();
            if (isVCRedist2012NotExist)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Application.StartupPath + "\\vcredist_x86 2012.exe";
                startInfo.Arguments = "/install /passive /norestart";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                VCPlus2012 = Process.Start(startInfo);
                processLabel.Text = "Microsoft Visual C++ Redistributable 2012 Update 4 paketinin yüklenilmesi bekleniyor..";
                Application.DoEvents();
            }

            if (isVCRedist2012NotExist)
            {
                while (!VCPlus2012.HasExited) ;
            }

            processLabel.Text = "Servislere başlat komutu gönderildi. Lütfen bekleyiniz.";

            //install apache
            ProcessStartInfo si = new ProcessStartInfo();
            si.FileName = httpPath;
            si.Arguments = "-k install";
            si.WindowStyle = ProcessWindowStyle.Hidden;
            // Neither install command is waited on; the 5-second sleep below is the only delay
            // before the services are queried.
            Process.Start(si);
            //install mysql
            ProcessStartInfo ssi = new ProcessStartInfo();
            ssi.FileName = mysqlPath;
            ssi.Arguments = "--install";
            ssi.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(ssi);
            System.Threading.Thread.Sleep(5000);

            // These names must match the services that httpd -k install and mysqld --install
            // register, or the Status reads below throw.
            ServiceController httpService = new ServiceController("Apache2.4");
            ServiceController mySqlService = new ServiceController("MySQL");
            // Any failure, including a WaitForStatus timeout after 5 seconds, is swallowed, so
            // setup continues even if a service did not start.
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(5000);
                if (httpService.Status != ServiceControllerStatus.Running)
                {
                    httpService.Start();
                    httpService.WaitForStatus(ServiceControllerStatus.Running, timeout);

                }
                System.Threading.Thread.Sleep(5000);
                if (mySqlService.Status != ServiceControllerStatus.Running)
                {
                    mySqlService.Start();
                    mySqlService.WaitForStatus(ServiceControllerStatus.Running, timeout); ;
                }
            }
            catch { }

            VersionHelper currentCodeVerson = new VersionHelper(VersionHelper.VersionType.CodeVersion);
            // When a change is reported, isFinished is held false while this thread blocks until
            // the update downloader finishes. Execution then falls through and sets it true.
            if (currentCodeVerson.VersionChange)
            {
                updateDownloader.processLabel.Text = "Güncelleme bulundu. Yüklemeye başlamak için Beldelix Lokal kurulumunun bitmesi bekleniyor...";
                updateDownloader.Download();
                this.isFinished = false;
                while (!updateDownloader.IsFinished());

            }
            else
            {

                updateDownloader.processLabel.Text = "Beldelix Lokal kurulumu tamamlandı.\nTarayıcı üzerinden http://localhost adresini yazarak ulaşabilirsiniz.";
                updateDownloader.processLabel.ForeColor = Color.Blue;
                updateDownloader.processLabel.Font = new Font("Microsoft Sans Serif", 10);
                // The progress bar is filled to its Maximum through OnWindowThread, while label
                // properties are assigned directly.
                DownloadsForm.OnWindowThread(updateDownloader.processBar, () => updateDownloader.processBar.Value = updateDownloader.processBar.Maximum);

                // UpdateDownloader.myDown is a separate static instance, so its label and bar are
                // set to the same completion state.
                UpdateDownloader.myDown.processLabel.Text = "Beldelix Lokal kurulumu tamamlandı.\nTarayıcı üzerinden http://localhost adresini yazarak ulaşabilirsiniz.";
                UpdateDownloader.myDown.processLabel.ForeColor = Color.Blue;
                UpdateDownloader.myDown.processLabel.Font = new Font("Microsoft Sans Serif", 10);
                DownloadsForm.OnWindowThread(UpdateDownloader.myDown.processBar, () => UpdateDownloader.myDown.processBar.Value = UpdateDownloader.myDown.processBar.Maximum);

                MessageBox.Show("Beldelix'ye giriş yaptıktan sonra lisans bilgilerinizi doğrulayın ve Beldelix Setup programını tekrar çalıştırarak güncellemeleri kontrol edin.", "Uyarı!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            processLabel.Text = "Beldelix Lokal kurulumu tamamlandı.\nTarayıcı üzerinden http://localhost adresini yazarak ulaşabilirsiniz.";
            processLabel.ForeColor = Color.Blue;
            processLabel.Font = new Font("Microsoft Sans Serif", 10);
            this.isFinished = true;

            UninstallerHelper.CreateUninstallListIfNotExist("Beldelix Server");

        }

        /// <summary>
        /// Returns true on the first uninstall subkey whose DisplayName exactly equals cppVers;
        /// subkeys without DisplayName yield null and never match.
        /// </summary>
        private bool CPPRedistControl(string cppVers)
        {
            string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(uninstallKey))
            {
                foreach (string skName in rk.GetSubKeyNames())
                {
                    using (Microsoft.Win32.RegistryKey sk = rk.OpenSubKey(skName))
                    {

                        Debug.WriteLine(sk.GetValue("DisplayName"));
                        if (cppVers == (string)sk.GetValue("DisplayName"))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called from Download before the package is fetched; two of the three names match the
        /// services started later in the handler.
        /// </summary>
        private void CloseAndRemoveService()
        {
            ServiceHelper httpServerService = new ServiceHelper("Apache2.4");
            httpServerService.StopService();
            ServiceHelper mySQLService = new ServiceHelper("MySQL");
            mySQLService.StopService();
            ServiceHelper cidService = new ServiceHelper("Beldelix WebSocket");
            cidService.StopService();
        }

        #endregion

        private bool isFinished = false;
        /// <summary>
        /// Static and created once for the type, so every instance of this downloader drives the
        /// same update downloader.
        /// </summary>
        private static UpdateDownloader updateDownloader = new UpdateDownloader();
    }
}
