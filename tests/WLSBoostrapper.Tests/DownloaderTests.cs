using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WLSBoostrapper.Service;
using Xunit;

namespace WLSBoostrapper.Tests
{
    public class DownloaderTests
    {
        static readonly string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        static readonly string stubsGen = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/.gen");

        static DownloaderTests()
        {
            //the installers that stand beside the program, here beside the test host
            string winProgram = Path.Combine(stubsGen, "WinProgram.exe");
            foreach (string name in new[] { "CIDSetup.exe", "vcredist_x86.exe", "vc_redist.x86.exe", "vcredist_x86 2012.exe" })
                File.Copy(winProgram, Path.Combine(Application.StartupPath, name), true);
        }

        /// <summary>
        /// Runs the job on a thread of its own, as DownloadsForm runs the downloaders, and waits for the condition
        /// </summary>
        static void Run(ThreadStart job, Func<bool> condition)
        {
            new Thread(job).Start();
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(120), "timed out");
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void LocalServiceIsDownloadedOverHttpsUnpackedAndInstalled()
        {
            File.Delete(Path.Combine(Application.StartupPath, "BeldelixLokalServis.zip"));
            string installed = Path.Combine(root, "BeldelixLocalService");
            if (Directory.Exists(installed)) Directory.Delete(installed, true);
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "AnyDesk.lnk");
            File.Delete(shortcut);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Beldelix Lokal Servis", false);

            new DownloadsForm("BeldelixLocalService");
            BeldelixLocalServiceDownloader downloader = new BeldelixLocalServiceDownloader();
            Run(new ManageDownloader(downloader).Download, downloader.IsFinished);

            Assert.True(File.Exists(Path.Combine(installed, "Beldelix Lokal Servis.exe")));
            Assert.Contains("TargetPath=" + root + "BeldelixLocalService/AnyDesk.exe", File.ReadAllText(shortcut));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Beldelix Lokal Servis"));
        }

        /// <summary>
        /// Runs the update from the given installed version until the database check that it ends with is done.
        /// The DownloadsForm must exist before this is compiled, which runs UpdateDownloader's static fields.
        /// </summary>
        static string RunUpdate(string installedVersion)
        {
            string server = Path.Combine(root, "BeldelixServer");
            if (Directory.Exists(server)) Directory.Delete(server, true);
            Directory.CreateDirectory(server);
            File.WriteAllText(Path.Combine(server, "version.txt"), installedVersion);
            File.WriteAllText(Path.Combine(server, "dbversion.txt"), "5.3");
            foreach (string zip in new[] { "BeldelixServer.zip", "3.2.zip", "3.3.zip" })
                File.Delete(Path.Combine(Application.StartupPath, zip));

            UpdateDownloader downloader = new UpdateDownloader();
            UpdateDownloader.myDown.processLabel.Text = string.Empty;
            Run(new ManageDownloader(downloader).Download, () => UpdateDownloader.myDown.processLabel.Text.StartsWith("Veritabanı kontrolleri tamamlandı"));
            Assert.Equal("3.3", File.ReadAllText(Path.Combine(server, "version.txt")));
            return server;
        }

        [Fact]
        public void UpdateAppliesEachMinorPackageAndDisablesWindowsUpdate()
        {
            using (RegistryKey wuauserv = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\wuauserv", true))
                wuauserv.DeleteValue("Start", false);

            new DownloadsForm("Update");
            string server = RunUpdate("3.1");

            Assert.Equal("<?php echo 'Beldelix 3.3';\n", File.ReadAllText(Path.Combine(server, "htdocs/index.php")));
            Assert.Equal(4, Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\wuauserv").GetValue("Start"));
        }

        [Fact]
        public void FailedDownloadIsNotInstalledAndLeavesNoFileBehind()
        {
            string zip = Path.Combine(Application.StartupPath, "3.9.zip");
            File.Delete(zip);
            new DownloadsForm("Update");
            UpdateDownloader downloader = new UpdateDownloader();
            bool installed = false;
            downloader.DownloadAndExtractEvent += () => installed = true;

            Run(() => downloader.GetRemoteFiles("https://packages.example/downloads/lokalservis/update/3.9.zip", "3.9.zip"),
                () => installed || downloader.processLabel.Text.StartsWith("Bir hata oluştu"));

            Assert.False(installed);
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void DatabaseCheckRecordsNoVersionWhenTheImportFails()
        {
            //no mysql.exe stands in the server folder, so the import brings no table
            string server = Path.Combine(root, "BeldelixServer");
            if (Directory.Exists(server)) Directory.Delete(server, true);
            Directory.CreateDirectory(server);
            File.WriteAllText(Path.Combine(server, "dbversion.txt"), "5.1");

            new DownloadsForm("MySQL");
            MySQLDownloader downloader = new MySQLDownloader();
            Run(new ManageDownloader(downloader).Download, () => downloader.processLabel.Text.StartsWith("Veritabanı kontrolleri tamamlandı"));

            Assert.Equal("5.1", File.ReadAllText(Path.Combine(server, "dbversion.txt")));
        }

        [Fact]
        public void HigherMajorUnpacksTheServerPackageIntoBeldelixServerBeforeTheMinorPackages()
        {
            //the server's database version is the package's for this run, so that the database check that ends it has nothing to do
            string servedDBVersion = Path.Combine(stubsGen, "www/packages.example/downloads/lokalservis/db/version.txt");
            string served = File.ReadAllText(servedDBVersion);
            File.WriteAllText(servedDBVersion, "5.1");
            new DownloadsForm("Update");
            string server;
            try
            {
                server = RunUpdate("2.9");
            }
            finally
            {
                File.WriteAllText(servedDBVersion, served);
            }

            Assert.True(File.Exists(Path.Combine(server, "Apache24/bin/httpd.exe")));
            Assert.False(Directory.Exists(Path.Combine(server, "MySQL/data")));
            Assert.Equal("<?php echo 'Beldelix 3.3';\n", File.ReadAllText(Path.Combine(server, "htdocs/index.php")));
        }
    }
}
