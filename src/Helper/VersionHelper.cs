using System;
using System.IO;
using System.Net;

namespace WLSBoostrapper.Helper
{
    /// <summary>
    /// Compares this machine's code or database version with the download server's
    /// </summary>
    public class VersionHelper
    {
        public enum VersionType { CodeVersion, DatabaseVersion }

        /// <summary>
        /// This machine's version
        /// </summary>
        public int majorVer, minorVer;
        /// <summary>
        /// Download server's version
        /// </summary>
        public int RmajorVer, RminorVer;

        private static readonly string basePath = string.Format("{0}{1}", Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixServer");
        private readonly string versionPath;
        private readonly string localVersion = string.Empty;
        private readonly string remoteVersion = string.Empty;

        public VersionHelper(VersionType versionType)
        {
            bool isCode = versionType == VersionType.CodeVersion;
            versionPath = Path.Combine(basePath, isCode ? "version.txt" : "dbversion.txt");
            if (File.Exists(versionPath)) localVersion = File.ReadAllText(versionPath).Trim();
            try
            {
                remoteVersion = new WebClient().DownloadString(isCode ? "https://packages.example/downloads/lokalservis/version.txt" : "https://packages.example/downloads/lokalservis/db/version.txt").Trim();
            }
            catch (WebException)
            {
            }
            SeperateMajorMinorVers(localVersion, out majorVer, out minorVer);
            RemoteSeperateMajorMinorVers();
        }

        /// <summary>
        /// True when this machine has a version and the download server has another one
        /// </summary>
        public bool VersionChange
        {
            get { return File.Exists(versionPath) && remoteVersion != string.Empty && localVersion != remoteVersion; }
        }

        /// <summary>
        /// Splits the download server's version into RmajorVer and RminorVer
        /// </summary>
        public void RemoteSeperateMajorMinorVers()
        {
            SeperateMajorMinorVers(remoteVersion, out RmajorVer, out RminorVer);
        }

        private static void SeperateMajorMinorVers(string version, out int major, out int minor)
        {
            string[] parts = version.Split('.');
            int.TryParse(parts[0], out major);
            minor = 0;
            if (parts.Length > 1) int.TryParse(parts[1], out minor);
        }

        public bool IsMajor()
        {
            return RmajorVer > majorVer;
        }

        /// <summary>
        /// Writes the download server's version as this machine's
        /// </summary>
        public void SetVersion()
        {
            File.WriteAllText(versionPath, remoteVersion);
        }

        public string GetServerType()
        {
            return Directory.Exists(Path.Combine(basePath, "Apache24")) ? "Apache" : "Nginx";
        }

        public bool BeldelixServerIsExist()
        {
            return Directory.Exists(basePath);
        }
    }
}
