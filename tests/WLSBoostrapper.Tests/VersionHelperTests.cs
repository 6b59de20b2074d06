using System;
using System.IO;
using WLSBoostrapper.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WLSBoostrapper.Tests
{
    public class VersionHelperTests
    {
        [Fact]
        public void ProgramAsksToUpdateOnlyWhenTheInstalledVersionDiffersFromTheServers()
        {
            string versionFile = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), "BeldelixServer", "version.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(versionFile));

            File.WriteAllText(versionFile, "3.1");
            VersionHelper older = new VersionHelper(VersionHelper.VersionType.CodeVersion);
            Assert.True(older.VersionChange);
            Assert.Equal(new[] { 3, 1, 3, 3 }, new[] { older.majorVer, older.minorVer, older.RmajorVer, older.RminorVer });

            File.WriteAllText(versionFile, "3.3");
            Assert.False(new VersionHelper(VersionHelper.VersionType.CodeVersion).VersionChange);

            File.Delete(versionFile);
            Assert.False(new VersionHelper(VersionHelper.VersionType.CodeVersion).VersionChange);
        }
    }
}
