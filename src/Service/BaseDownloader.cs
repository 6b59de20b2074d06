using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using WLSBoostrapper.Helper;

namespace WLSBoostrapper.Service
{
    /// <summary>
    /// Downloader Classes BaseClass
    /// </summary>
    public abstract class BaseDownloader
    {

        /// <summary>
        /// Temp Progressbar Positions
        /// </summary>
        public static int positionYprog = 100, positionYlabel =130;
        public Label processLabel;
        public ProgressBar processBar;

        /// <summary>
        /// DownAndExtractEvent public
        /// </summary>
        public event DownloadAndExtractDelegate DownloadAndExtractEvent;
        /// <summary>
        /// Downlaod and Extract Control property
        /// </summary>
        public bool IsDownloadAndExtract
        {
            set
            {
                _IsDownloadAndExtract = value;
                if (_IsDownloadAndExtract)
                {
                    // Subscribe to DownloadAndExtractEvent before this is set true, since it is
                    // raised without a null check.
                    DownloadAndExtractEvent();
                }
            }
            get
            {
                return _IsDownloadAndExtract;
            }
        }

        /// <summary>
        /// Download event
        /// </summary>
        public event DownloadDelegate DownloadEvent;
        /// <summary>
        /// Is download control property
        /// </summary>
        public bool IsDownload
        {
            set
            {
                _IsDownloaded = value;
                if (_IsDownloaded)
                {
                    // The same holds for DownloadEvent before IsDownload is set true.
                    DownloadEvent();
                }
            }
            get
            {
                return _IsDownloaded;
            }
        }

        string FILEPATH = string.Empty;
        /// <summary>
        /// FileName Property
        /// </summary>
        public string FILENAME = string.Empty;
        private bool _IsDownloadAndExtract = false;
        private bool _IsDownloaded = false;
        /// <summary>
        /// Constructor class
        /// Setting positions and progress bars and labels for notify the user
        /// </summary>
        public BaseDownloader()
        {
            // The type name without "Downloader" picks the controls and the extract folder. For
            // example, MySQLDownloader gives "MySQL", which selects progProcessMySQL and
            // progLabelMySQL.
            FILENAME = this.GetType().Name.Replace("Downloader","");
            // DownloadsForm.dForm must exist and hold the matching controls before any downloader
            // is constructed.
            processBar = DownloadsForm.dForm.Controls.OfType<ProgressBar>().ToList().Where(i => i.Name == string.Format("{0}{1}", "progProcess", FILENAME)).FirstOrDefault();
            processBar.Location = new Point(44,positionYprog);
            processLabel = DownloadsForm.dForm.Controls.OfType<Label>().ToList().Where(i => i.Name == string.Format("{0}{1}", "progLabel", FILENAME)).FirstOrDefault();
            processLabel.Location = new Point(44,positionYlabel);
            processBar.Visible = true;
            processLabel.Visible = true;
            // The counters are static, so each new downloader sits 65 pixels below the previous
            // one: the first bar is at y 100, the second at 165.
            positionYprog += 65;
            positionYlabel += 65;
            
        }
        /// <summary>
        /// Get downloaded files method
        /// </summary>
        /// <param name="remoteUrl">package remote url</param>
        /// <param name="fileName">package file name</param>
        public void GetRemoteFiles(string remoteUrl, string fileName)
        {
            // Sets the process-wide protocol list before each download, limiting HTTPS to TLS 1.1
            // and 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            try
            {
                FILEPATH = string.Format("{0}\\{1}", Application.StartupPath, fileName);
                // An existing file is taken as the package and extracted without downloading.
                if (!System.IO.File.Exists(FILEPATH))
                {
                    processLabel.Text = string.Format("{0} indiriliyor...", fileName);
                    DownloadsForm.OnWindowThread(processBar, () => { processBar.Value = 0; processBar.Maximum = 100; });
                    System.Net.WebClient wc = new System.Net.WebClient();
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                    wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressChanged);
                    // Returns at once. Completed starts extraction on a new thread when the
                    // download ends.
                    wc.DownloadFileAsync(new Uri(remoteUrl), string.Format("{0}/{1}", Application.StartupPath, fileName));
                }
                else
                {

                    thr = new Thread(ExtractFiles);
                    thr.Start();

                }

            }
            catch (Exception e)
            {
                // Catches only synchronous failures. Download errors arrive in Completed.
                processLabel.Text = string.Format("Bir hata oluştu : {0}", e.Message);
            }
        }
        /// <summary>
        /// ProgressChanged Event
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadsForm.OnWindowThread(processBar, () => processBar.Value = e.ProgressPercentage);
            processLabel.Text = string.Format("{0} indiriliyor. %{1} {2}",FILENAME, e.ProgressPercentage, "tamamlandı..");

        }
        /// <summary>
        /// Completed Download Event
        /// </summary>
        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            ((System.Net.WebClient)sender).Dispose();
            if (e.Error != null)
            {
                //a failed download is not installed, and leaves no file that the next run would take for the package
                processLabel.Text = string.Format("Bir hata oluştu : {0}", e.Error.Message);
                System.IO.File.Delete(FILEPATH);
                return;
            }
            processLabel.Text = string.Format("İndirme tamamlandı.");
            thr = new Thread(ExtractFiles);
            thr.Start();
        }
        /// <summary>
        /// Thre object for Extracting Process
        /// </summary>
        private Thread thr;
        /// <summary>
        /// Extract Files method
        /// </summary>
        public void ExtractFiles()
        {
            try
            {
                processLabel.Text = "Dosyalar kuruluyor.";
                VersionHelper vh = new VersionHelper(VersionHelper.VersionType.CodeVersion);
                // Read before extracting: entries under MySQL/data are written only on a first
                // install, so an update keeps the existing database files.
                bool isInstall = !vh.BeldelixServerIsExist();
                FileInfo fInfo = new FileInfo(FILEPATH);
                // An empty file is not opened but is still reported as extracted below.
                if (fInfo.Length > 0)
                {
                    using (ZipFile zp = Ionic.Zip.ZipFile.Read(string.Format(FILEPATH)))
                    {

                        // The drive root of the user profile plus FILENAME, e.g. C:\ and
                        // BeldelixServer give C:\BeldelixServer.
                        var destPath = string.Format("{0}{1}", System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), FILENAME);
                        if (!System.IO.Directory.Exists(destPath)) System.IO.Directory.CreateDirectory(destPath);
                        var count = 0;
                        // The bar counts entries, not bytes, so skipped data entries leave it
                        // short of the maximum.
                        DownloadsForm.OnWindowThread(processBar, () => { processBar.Value = 0; processBar.Maximum = zp.Count; });
                        foreach (ZipEntry entry in zp)
                        {

                            if (!entry.FileName.Contains("MySQL/data") || isInstall)
                            {
                                // Entry counts are shown only while the label is blue, the colour
                                // a downloader's finishing text sets.
                                if (processLabel.ForeColor == Color.Blue)
                                    processLabel.Text = string.Format("{0} kuruluyor. - {1}/{2}",FILENAME, count, zp.Count);
                                try
                                {
                                    entry.Extract(destPath, ExtractExistingFileAction.OverwriteSilently);
                                    count++;
                                    DownloadsForm.OnWindowThread(processBar, () => processBar.Value += 1);
                                }
                                catch(UnauthorizedAccessException ue)
                                {
                                    // Access denied on these three executables is ignored. On any
                                    // other entry it aborts the extraction.
                                    if (entry.FileName != "AA_v3.exe" && entry.FileName != "BeldelixDestek.exe" && entry.FileName != "WLSStartupService.exe")
                                    {
                                        throw new UnauthorizedAccessException();
                                    }
                                }
                               
                            }

                        }
                    }

                }
                try
                {
                    // Raised on this worker thread. Loops polling IsDownloadAndExtract are
                    // released here.
                    IsDownloadAndExtract = true;
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("{0}{1}{2}{3}{4}",ex.StackTrace, Environment.NewLine, ex.InnerException, Environment.NewLine, ex.Message));
                    // Rethrown after the message so the outer handlers still run.
                    throw;
                }
                
                
            }
            catch (UnauthorizedAccessException ue)
            {
                // Access and zip failures only update the label and leave IsDownloadAndExtract
                // false.
                processLabel.Text = "İşlenen dosyalardan biri açık olduğundan dolayı hata oluştu";
            }
            catch (ZipException zx)
            {
                processLabel.Text = "Zip dosyası bulunamadı";
            }
            catch (Exception ex)
            {
                processLabel.Text = string.Format("Bir hata oluştu");
               
                // Any other failure ends the application.
                Application.Exit();
            }
        }
        void Zp_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            if (e.TotalBytesToTransfer > 0)
            {
                processBar.Value = Convert.ToInt32(100 * e.BytesTransferred / e.TotalBytesToTransfer);
            }
        }

    }
}
