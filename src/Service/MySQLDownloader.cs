using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WLSBoostrapper.Helper;
using WLSBoostrapper.Interface;

namespace WLSBoostrapper.Service
{
    /// <summary>
    /// Downloader MySQL and Update DB
    /// </summary>
    public class MySQLDownloader : BaseDownloader, IDownloader
    {
        string DOWNLOADEDURL = string.Empty;
        /// <summary>
        /// Downloads database
        /// </summary>
        /// <returns></returns>
        public bool Download()
        {
            // Subscribed first so that setting IsDownloadAndExtract true below has a handler to
            // raise.
            this.DownloadAndExtractEvent += MySQLDownloader_DownloadAndExtractEvent;
            var settingsExists = true;
            var process = new System.Diagnostics.Process();
            if (settingsExists)
            {
                var procInfo = new System.Diagnostics.ProcessStartInfo();
                procInfo.FileName = Application.StartupPath + "\\vcredist_x86.exe";
                procInfo.Arguments = "/install /passive /norestart";
                procInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                // Runs the installer shipped in the startup folder. The loop below blocks until it
                // exits.
                process = System.Diagnostics.Process.Start(procInfo);
                processLabel.Text = "Microsoft Visual C++ Redistributable 2013 paketinin yüklenilmesi bekleniyor..";
                
                // Lets the label repaint before the blocking wait.
                Application.DoEvents();
            }
            if (settingsExists)
            {
                while (!process.HasExited)
                {
                }
            }
            VersionHelper dbVersionHelper = new VersionHelper(VersionHelper.VersionType.DatabaseVersion);
            dbVersionHelper.RemoteSeperateMajorMinorVers();

            if (dbVersionHelper.VersionChange)
            {
                processLabel.Text = "Veritabanı indiriliyor...";

                string sqlMothersFile = string.Format("{0}MySQL//kbeldelix_200300.sql", Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile)));
                // The old SQL files and zip are removed so GetRemoteFiles downloads afresh and the
                // File.Exists checks below see only what this package extracts.
                if (File.Exists(sqlMothersFile)) File.Delete(sqlMothersFile);
                string sqlTemp = string.Format("{0}MySQL//update.sql", Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile)));
                if (File.Exists(sqlTemp)) File.Delete(sqlTemp);

                string sqlZip = string.Format("{0}\\{1}", Application.StartupPath,"200300.zip");
                if (File.Exists(sqlZip)) File.Delete(sqlZip);

                // Remote major and minor form the name, e.g. 3 and 7 give db_3.7.zip.
                DOWNLOADEDURL = string.Format("https://packages.example/downloads/lokalservis/db/db_{0}.zip", dbVersionHelper.RmajorVer.ToString() + "." + dbVersionHelper.RminorVer.ToString());
                GetRemoteFiles(DOWNLOADEDURL, "200300.zip");
                // Busy-waits until extraction sets the flag, then clears it so the next package
                // can be awaited.
                while (!IsDownloadAndExtract) { }
                IsDownloadAndExtract = false;

                processLabel.Text = "Veritabanı içeri alınıyor...";

                MySQLHelper mySqlH = new MySQLHelper(ref processLabel);
                bool sonuc = false;
                if (File.Exists(sqlMothersFile))
                {
                    // Without the base dump sonuc stays false, so no updates run and the version
                    // is not saved.
                    sonuc = mySqlH.ImportSQLFile(sqlMothersFile, processBar);
                }

                VersionHelper dbVersionHelperMother = new VersionHelper(VersionHelper.VersionType.DatabaseVersion);

                // Applies each minor update after the local one up to the remote one. Local 4 and
                // remote 7 fetch 3.5, 3.6 and 3.7, stopping after the first failed update.
                for (int i = dbVersionHelperMother.minorVer; sonuc && i < dbVersionHelperMother.RminorVer; i++)
                {
                    string fileName = string.Format("{0}.{1}.zip", dbVersionHelperMother.RmajorVer, i + 1);
                    DOWNLOADEDURL = string.Format("https://packages.example/downloads/lokalservis/db/db_{0}", fileName);
                    GetRemoteFiles(DOWNLOADEDURL, fileName);
                    while (!IsDownloadAndExtract) { }
                    IsDownloadAndExtract = false;
                    if (File.Exists(sqlTemp))
                    {
                        // A package without update.sql leaves sonuc unchanged.
                        sonuc = mySqlH.EntryAndProgDBUpdate(sqlTemp);
                    }
                }
                //a failed import or update is tried again on the next check
                if (sonuc) dbVersionHelper.SetVersion();
            }
            
            processLabel.Text = "Veritabanı kontrolleri tamamlandı.\nTarayıcı üzerinden http://localhost adresini yazarak ulaşabilirsiniz.";
            processLabel.ForeColor = Color.Blue;
            processLabel.Font = new Font("Microsoft Sans Serif",10);
            DownloadsForm.OnWindowThread(processBar, () => { processBar.Maximum = 100; processBar.Value = 100; });
            try
            {
                // A failure to delete the zip is ignored.
                File.Delete(Application.StartupPath + "\\200300.zip");
            }
            catch (Exception er)
            {
            }
            // Always returns false, and IsFinished here also always returns false.
            return false;

        }
        /// <summary>
        /// Download and Extract Database
        /// </summary>
        void MySQLDownloader_DownloadAndExtractEvent()
        {
          
        }
        /// <summary>
        /// Is Database Updating
        /// </summary>
        /// <returns>True if finished</returns>
        public bool IsFinished()
        {
            return false;
        }
    }
}
