/*
 * Runs the telnet diagnostic console as a Windows-style service. Main configures log4net from the
 * application configuration, passes the arguments to the inherited RunService and returns
 * ExitCode. OnStart builds and starts the TelnetService, OnStop stops it, and a shutdown goes
 * through the same stop path. Pausing only writes to the log, so the console keeps serving while
 * the service is paused. The installer registers the service under the same name the constructor
 * gives the base class, running as the LocalService account.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.ServiceProcess;
using log4net;
using log4net.Config;
using Pegasus.Diagnostics.Telnet;
using Pegasus.ServiceProcess;

namespace Pegasus.Examples.ServiceHost
{
    /// <summary>
    /// Example service: runs the telnet diagnostic console while it is started. Run it with /app
    /// for the application window, or under a service host.
    /// </summary>
    public class ServiceHost : ServiceExecutable
    {
        private static ILog s_log = LogManager.GetLogger(typeof(ServiceHost));
        private TelnetService m_telnet;

        public ServiceHost()
            : base("PegasusServiceHost")
        {
            CanPauseAndContinue = true;
            CanShutdown = true;
            ServiceInstallerType = typeof(ServiceHostInstaller);
        }

        public static int Main(string[] args)
        {
            XmlConfigurator.Configure();
            ServiceHost service = new ServiceHost();
            service.RunService(args);
            return service.ExitCode;
        }

        protected override void OnStart(string[] args)
        {
            string port = ConfigurationManager.AppSettings["TelnetPort"];
            // A missing TelnetPort setting falls back to 2323. A value that is not a number makes
            // int.Parse throw a FormatException, so the start fails.
            m_telnet = new TelnetService(port != null ? int.Parse(port) : 2323);
            m_telnet.Start();
            s_log.InfoFormat("Started, telnet console on port {0}", port ?? "2323");
        }

        protected override void OnPause()
        {
            s_log.Info("Paused");
        }

        protected override void OnContinue()
        {
            s_log.Info("Continued");
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        protected override void OnStop()
        {
            m_telnet.Stop();
            s_log.Info("Stopped");
        }
    }

    /// <summary>
    /// Installs the example as a service (/install); needs a service controller, so Windows.
    /// </summary>
    [RunInstaller(true)]
    public class ServiceHostInstaller : Installer
    {
        public ServiceHostInstaller()
        {
            ServiceProcessInstaller process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalService;
            ServiceInstaller service = new ServiceInstaller();
            service.ServiceName = "PegasusServiceHost";
            Installers.Add(process);
            Installers.Add(service);
        }
    }
}
