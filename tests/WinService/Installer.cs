/*
 * Registers the service with Windows under the LocalSystem account.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Sample
{
    /// <summary>
    /// This attribute lets installer tools find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class SampleInstaller : Installer
    {
        public SampleInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            // Uninstalling and controlling the service use this name.
            Installers.Add(new ServiceInstaller { ServiceName = "CyvaTorSample" });
        }
    }
}
