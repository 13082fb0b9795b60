/*
 * Registers Windows services for installation. A subclass's constructor chooses the account, and
 * this base adds one ServiceProcessInstaller for it; AddServiceInstaller then adds the name,
 * display name, description and start mode of each service. The static InstallService and
 * UninstallService methods run the managed installer over an assembly's file and report the
 * outcome as a boolean.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace Valvovio.ServiceProcess
{
    [RunInstaller(true)]
    public abstract class ServiceInstaller : Installer
    {
        #region Constructor

        /// <summary>
        /// The empty user name and password are stored only when the account is
        /// ServiceAccount.User.
        /// </summary>
        protected ServiceInstaller(ServiceAccount account) : this(account, string.Empty, string.Empty)
        {
        }

        protected ServiceInstaller(ServiceAccount account, string userName, string password)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            ServiceProcessInstaller process = new ServiceProcessInstaller();
            process.Account = account;

            // Credentials are kept only for a user account; for any other account the given name
            // and password are ignored.
            if (process.Account == ServiceAccount.User)
            {
                process.Username = userName;
                process.Password = password;
            }

            this.Installers.Add(process);
        }

        #endregion

        #region Helper Methods

        public static bool InstallService()
        {
            // GetExecutingAssembly returns the assembly that contains this class, so pass the
            // service's own assembly when it is a different one.
            return InstallService(Assembly.GetExecutingAssembly());
        }

        public static bool InstallService(Assembly assembly)
        {
            try
            {
                System.Configuration.Install.ManagedInstallerClass.InstallHelper(new[] { assembly.Location });
            }
            catch
            {
                // Any exception from the installer is swallowed and reported only as false.
                return false;
            }

            return true;
        }

        public static bool UninstallService()
        {
            return UninstallService(Assembly.GetExecutingAssembly());
        }

        public static bool UninstallService(Assembly assembly)
        {
            try
            {
                // The /u switch makes the same helper uninstall instead of install.
                System.Configuration.Install.ManagedInstallerClass.InstallHelper(new[] { "/u", assembly.Location });
            }
            catch
            {
                return false;
            }

            return true;
        }

        protected void AddServiceInstaller(string serviceName, string displayName, string description, ServiceStartMode startType)
        {
            System.ServiceProcess.ServiceInstaller installer = new System.ServiceProcess.ServiceInstaller();
            installer.ServiceName = serviceName;
            installer.DisplayName = displayName;
            installer.Description = description;
            installer.StartType = startType;

            this.Installers.Add(installer);
        }

        #endregion
    }
}
