/*
 * Downloads and unpacks the local service package through BaseDownloader, then finishes setup in
 * the handler it attaches to DownloadAndExtractEvent. The handler runs a bundled setup program
 * silently and waits for it. It then writes three desktop shortcuts pointing into the service
 * folder on the user profile's drive root, updates the status label and registers an uninstall
 * entry. IsFinished reports a flag that only this handler sets, so callers poll it after Download
 * returns.
 */
using IWshRuntimeLibrary;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WLSBoostrapper.Helper;
using WLSBoostrapper.Interface;

namespace WLSBoostrapper.Service
{
    class BeldelixLocalServiceDownloader : BaseDownloader, IDownloader
    {
        #region [FIELD]
        private const string DOWNLOADEDURL = "https://downloads.example/lokalservis/BeldelixLokalServis.zip";
        private const string FILENAME = "BeldelixLokalServis.zip";

        #endregion

        #region [METHOD]
        /// <summary>
        /// Each call adds the handler again, so calling it twice on one instance runs setup twice
        /// per event. The return value carries no result; completion is read through IsFinished.
        /// </summary>
        public bool Download()
        {
            DownloadAndExtractEvent += BeldelixLocalServiceDownloader_DownloadAndExtractEvent;
            GetRemoteFiles(DOWNLOADEDURL, FILENAME);

            return false;
        }

        public bool IsFinished()
        {
            return this.isFinished;
        }
        #endregion

        #region [EVENTS]

        private void BeldelixLocalServiceDownloader_DownloadAndExtractEvent()
        {
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            //Install CID Packet
            try
            {
                Process cidSetup = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Application.StartupPath + "\\CIDSetup.exe";
                startInfo.Arguments = "/verysilent";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Process.Start returns a new Process, replacing the empty one created above.
                cidSetup = Process.Start(startInfo);
                processLabel.Text = "Caller ID paketinin yüklenilmesi bekleniyor.";
                // Lets the label repaint before the wait loop below blocks this thread until the
                // setup exits.
                Application.DoEvents();

                while (!cidSetup.HasExited) ;
            }
            catch (Exception ex)
            {
                // Failing to start the setup, for example when the executable is missing, only
                // shows a warning; shortcut creation and the rest of setup still run.
                MessageBox.Show("Caller ID paketi yüklenirken bir problem oluştu. Caller ID paketini manuel olarak kurmanız gerekebilir.", "Uyarı!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }


            //create shortcut
            WshShell shell = new WshShell();
            // The desktop folder path has no trailing separator, hence the leading backslash in
            // the file name.
            string shortcutAddress = string.Format("{0}{1}", desktopPath, "\\Beldelix Lokal Servis.lnk");
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
            shortcut.Description = "Beldelix için çeşitli servisler içerir.";
            shortcut.WorkingDirectory = string.Format("{0}{1}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixLocalService");
            // Both paths point to the service executable at the drive root, for example C:\ plus
            // the folder and file name.
            shortcut.RelativePath = string.Format("{0}{1}/{2}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixLocalService", "Beldelix Lokal Servis.exe");
            shortcut.TargetPath = string.Format("{0}{1}/{2}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixLocalService", "Beldelix Lokal Servis.exe");
            shortcut.Save();

            //I did not make another class for these process because of its small and uncomplicated structure
            WshShell shell2 = new WshShell();
            // These two shortcuts set only a target and description, with no working directory,
            // unlike the first.
            string shortcutAddress2 = string.Format("{0}{1}", desktopPath, "\\AnyDesk.lnk");
            IWshShortcut shortcut2 = (IWshShortcut)shell2.CreateShortcut(shortcutAddress2);
            shortcut2.Description = "Uzak masaüstü programı.";
            shortcut2.TargetPath = string.Format("{0}{1}/{2}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixLocalService", "AnyDesk.exe");
            shortcut2.Save();

            WshShell shell3 = new WshShell();
            string shortcutAddress3 = string.Format("{0}{1}", desktopPath, "\\Ammy Destek.lnk");
            IWshShortcut shortcut3 = (IWshShortcut)shell3.CreateShortcut(shortcutAddress3);
            shortcut3.Description = "Uzak masaüstü programı.";
            shortcut3.TargetPath = string.Format("{0}{1}/{2}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixLocalService", "AA_v3.exe");
            shortcut3.Save();

            processLabel.Text = "Beldelix Lokal Servis kurulumu tamamlandı.\nMasaüstü üzerindeki kısayol linkinden programı çalıştırabilirsiniz.";
            processLabel.ForeColor = Color.Blue;
            processLabel.Font = new Font("Microsoft Sans Serif", 10);

            // The flag is set last, so pollers see true only after shortcuts, label text and the
            // uninstall entry are all done.
            UninstallerHelper.CreateUninstallListIfNotExist("Beldelix Lokal Servis");
            this.isFinished = true;
        }
        #endregion

        private bool isFinished = false;


    }

}
