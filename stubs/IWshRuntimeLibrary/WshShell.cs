// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which has no counterpart here.
// Save writes the shortcut as a text file holding its target, working folder and description.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string RelativePath { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink.Replace('\\', '/'));
        }
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public string RelativePath { get; set; }
        public string TargetPath { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullName));
            File.WriteAllText(fullName, string.Format("TargetPath={0}\r\nWorkingDirectory={1}\r\nDescription={2}\r\n", TargetPath, WorkingDirectory, Description));
        }
    }
}
