using System;
using System.ServiceProcess;
using Microsoft.Win32;

namespace WLSBoostrapper.Helper
{
    /// <summary>
    /// Starts, stops and disables a Windows service
    /// </summary>
    public class ServiceHelper
    {
        private readonly string serviceName;

        public ServiceHelper(string serviceName)
        {
            this.serviceName = serviceName;
        }

        public void StopService()
        {
            ChangeStatus(ServiceControllerStatus.Stopped);
        }

        public void StartService()
        {
            ChangeStatus(ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Stops the service and disables its start
        /// </summary>
        public void OffService()
        {
            StopService();
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\Services\{0}", serviceName), true))
            {
                if (rk != null) rk.SetValue("Start", 4, RegistryValueKind.DWord);
            }
        }

        private void ChangeStatus(ServiceControllerStatus status)
        {
            //a service that is missing or cannot be controlled is passed over
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != status)
                    {
                        if (status == ServiceControllerStatus.Running) service.Start();
                        else service.Stop();
                        service.WaitForStatus(status, TimeSpan.FromMilliseconds(5000));
                    }
                }
            }
            catch { }
        }
    }
}
