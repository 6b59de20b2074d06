using Microsoft.Win32;

namespace WLSBoostrapper.Helper
{
    /// <summary>
    /// Windows uninstall list entries
    /// </summary>
    public static class UninstallerHelper
    {
        /// <summary>
        /// Creates the uninstall entry of the given name when it is missing
        /// </summary>
        public static void CreateUninstallListIfNotExist(string name)
        {
            string uninstallKey = string.Format(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", name);
            if (Registry.LocalMachine.OpenSubKey(uninstallKey) != null) return;
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(uninstallKey))
            {
                rk.SetValue("DisplayName", name);
            }
        }
    }
}
