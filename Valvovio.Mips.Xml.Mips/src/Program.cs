/*
 * Serves as the process entry point. A single --install or --uninstall argument registers or
 * removes the service through MipsInstaller and returns 0 on success or 1 on failure as the exit
 * code. Any other arguments attach a file logger, load mips.xml from the application folder and
 * run the invoice processing service.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using Valvovio.Diagnostics;
using Valvovio.Mips.Xml.Config;
using Valvovio.Mips.Xml.Mips.Services;

namespace Valvovio.Mips.Xml.Mips
{
    /// <summary>
    /// Starts the MIPS service, or installs or uninstalls it with --install or --uninstall.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument is needed; "--install extra" or two flags fall through to
            // running the service.
            if (args != null && args.Length == 1 && (args[0] == "--install" || args[0] == "--uninstall"))
            {
                bool install = args[0] == "--install";
                bool done = install
                    ? MipsInstaller.InstallService(typeof(Program).Assembly)
                    : MipsInstaller.UninstallService(typeof(Program).Assembly);
                System.Console.WriteLine("{0} {1}.", install ? "Install" : "Uninstall", done ? "succeeded" : "failed");
                return done ? 0 : 1;
            }

            LoggerManager.Attach(new FileLogger2("mips", Application.Path));
            // A failing load throws before ServiceBase.Run, so the service is never started.
            var settings = MipsXml.Load(Path.Combine(Application.Path, "mips.xml"));
            // ServiceBase.Run blocks until the service stops, and 0 is returned whatever the
            // service did.
            ServiceBase.Run(new InvoiceProcessingService(settings.ProcessingSettings));
            return 0;
        }
    }

    /// <summary>
    /// Installs MIPS as a service of the local system.
    /// </summary>
    [RunInstaller(true)]
    public class MipsInstaller : Valvovio.ServiceProcess.ServiceInstaller
    {
        public MipsInstaller()
            : base(ServiceAccount.LocalSystem)
        {
            AddServiceInstaller("MIPS", "MIPS", "Sends Finvoice and scanned PDF invoices to Expera.", ServiceStartMode.Automatic);
        }
    }
}
