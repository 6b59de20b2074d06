using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WLSBoostrapper.Interface;
using WLSBoostrapper.Service;
using Xunit;

namespace WLSBoostrapper.Tests
{
    public class DownloaderTests
    {
        static readonly string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

        static DownloaderTests()
        {
            //the installers that stand beside the program, here beside the test host
            string winProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/.gen/WinProgram.exe");
            foreach (string name in new[] { "CIDSetup.exe", "vcredist_x86.exe", "vc_redist.x86.exe", "vcredist_x86 2012.exe" })
                File.Copy(winProgram, Path.Combine(Application.StartupPath, name), true);
        }

        /// <summary>
        /// Runs the downloader on a thread of its own, as DownloadsForm does, and waits for the condition
        /// </summary>
        static void Run(BaseDownloader downloader, Func<bool> condition)
        {
            new Thread(() => new ManageDownloader((IDownloader)downloader).Download()).Start();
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
            Run(downloader, downloader.IsFinished);

            Assert.True(File.Exists(Path.Combine(installed, "Beldelix Lokal Servis.exe")));
            Assert.Contains("TargetPath=" + root + "BeldelixLocalService/AnyDesk.exe", File.ReadAllText(shortcut));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Beldelix Lokal Servis"));
        }
    }
}
