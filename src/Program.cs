using System;
using System.Windows.Forms;
using WLSBoostrapper.Helper;

namespace WLSBoostrapper
{
    /// <summary>
    /// Application main class
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Application main function
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            bool silent = false;
            if (args.Length!=0)
            {
                // An argument that does not parse as a boolean leaves silent false, so the main
                // form still opens.
                bool.TryParse(args[0], out silent);
            }
            VersionHelper versHelp = new VersionHelper(VersionHelper.VersionType.CodeVersion);
            if (versHelp.VersionChange)
            {
                // Asked only when the code version changed. Answering No still opens the main form
                // unless the program was started silently.
                DialogResult result=MessageBox.Show("Beldelix Server sürümünüzü güncellemek istermisiniz?", "Bilgilendirme!", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result == DialogResult.Yes)
                    Application.Run(new DownloadsForm("Update"));
                else if(!silent)
                    Application.Run(new MainBoostForm());
            }
            else if(!silent)
            {
                Application.Run(new MainBoostForm());
            }

        }
    }
}
