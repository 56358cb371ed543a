using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using System.IO;

using Pegasus.Collections.Generic;
using log4net;
using Pegasus.Windows.Forms;

namespace Pegasus.ServiceProcess
{
	/// <summary>
	/// Exe wraper for a service object.
	/// </summary>
	public class ServiceExecutable : ServiceBase
	{
		#region Constructors

		/// <summary>
		/// Default constructor, not to be used.
		/// </summary>
		[Obsolete("Use ServiceExecutable( string serviceName ) constructor", true)]
		public ServiceExecutable() : this("UnknownPegasusService")
		{}

		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="serviceName">Name of the service</param>
		public ServiceExecutable( string serviceName )
		{
			m_log.DebugFormat("ServiceExecutable( serviceName = {0} )", serviceName);

			// initialize the component
			Diagnostics.ParamCode.AssertNotEmpty(serviceName, "serviceName");
			ServiceName = serviceName;

			// Without a debugger this defaults to service mode; with one attached it runs as a
			// desktop window unless RunAsService is set afterwards.
			m_asService = !Debugger.IsAttached;

			MsgBox.ErrorCaption = serviceName + " Error";
			MsgBox.NonErrorCaption = serviceName;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets whether or not the service will run as a service or as a application.
		/// </summary>
		public bool RunAsService
		{
			get { return m_asService; }
			set { m_asService = value; }
		}

		/// <summary>
		/// Gets or sets the installer type that performs custom work when the service is installed or uninstalled.
		/// </summary>
		public Type ServiceInstallerType
		{
			get { return m_serviceInstallerType; }
			set { m_serviceInstallerType = value; }
		}
		#endregion Properties

		#region Member variables

		/// <summary>
		/// Gets or sets an installer assembly that performs custom work when the service is installed or uninstalled. 
		/// </summary>
		private Type m_serviceInstallerType;

		#endregion

		#region Public methods

		/// <summary>
		/// Generic initialization logic to run the service.
		/// </summary>
		/// <param name="args">Service arguments placed in the windows service PATH.</param>
		public void RunService( string[] args )
		{
			if (args != null && args.Length > 0)
				m_log.DebugFormat("ServiceExecutable:RunService( args = {0} )", args);

			// Arguments are read in order and matched without regard to case; the first install,
			// uninstall or help option ends the run without starting the service, and unknown
			// arguments are ignored.
			foreach (string arg in args ?? new string[0])
			{
				switch (arg.ToLower())
				{
						// run like a application
					case "/app":
						m_asService = false;
						break;

						// install the service
					case "/install":
						InstallService(true);
						return;

						// uninstall the service
					case "/uninstall":
						InstallService(false);
						return;

					// print help
					case "/help":
					case "-help":
					case "/h":
					case "-h":
					case "/?":
					case "-?":
						PrintHelp();
						return;
				}
			}

			if (m_asService)
			{
				m_log.Debug("ServiceExecutable:RunService: Running as a service.");

				// startup all the services
				ServiceBase.Run(this);
			}
			else
			{
				m_log.Debug("ServiceExecutable:RunService: Running as a application.");

				// tell the service that is has started
				OnStart(args);

				// when the service is a com object we emulate service running with a form
				FormServiceApplication appDialog = new FormServiceApplication(this);
				System.Windows.Forms.Application.Run(appDialog);
				
				// OnStop runs only when the form closes with an OK result, so closing it any other
				// way skips the stop logic.
				if (appDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
				{
					// tell the service that is has stopped
					OnStop();
				}
				
				// Release application resources
				System.Windows.Forms.Application.Exit();
			}
		}

		/// <summary>
		/// Returns true if the  service is installed on the this system.
		/// </summary>
		/// <returns></returns>
		public bool IsServiceInstalled()
		{
			ServiceController[] controllers = ServiceController.GetServices();
			foreach (ServiceController current in controllers)
				if (current.ServiceName == ServiceName)
					return true;

			return false;
		}

		/// <summary>
		/// Helper call back for the inheritting class or partial class.
		/// </summary>
		internal void FireOnPause() { OnPause(); }
		
		/// <summary>
		/// Helper call back for the inheritting class or partial class.
		/// </summary>
		internal void FireOnContinue() { OnContinue(); }
		
		/// <summary>
		/// Helper call back for the inheritting class or partial class.
		/// </summary>
		internal void FireOnShutdown() { OnShutdown(); }
		#endregion Public methods

		#region Protected methods and overloads

		/// <summary>
		/// Installs or uninstalls the service.
		/// </summary>
		/// <param name="doInstall">If true the service will be installed else it will be uninstalled</param>
		protected virtual void InstallService( bool doInstall )
		{
			try
			{
				if (m_serviceInstallerType != null)
				{
					ConstructorInfo ctor = m_serviceInstallerType.GetConstructor(new Type[0]);
					Installer installer = (Installer) ctor.Invoke(new object[0]);
					if (installer != null)
					{
						InstallContext ctx = new InstallContext();
						installer.Context = ctx;
						// The installer is given its own assembly's location as the path to
						// install.
						ctx.Parameters["assemblypath"] = installer.GetType().Assembly.Location;

						// install in the properties for roll back
						DictionaryApplicationData<string, object> data 
							= new DictionaryApplicationData<string, object>(ServiceName + "InstallInfo");

						// perfrom the current intallation mode
						if (doInstall)
						{
							if (!IsServiceInstalled())
							{
								data.Clear();
								installer.Install(data);
								data.Save();

								MsgBox.InfoBox("Service installed sucessfully.");
							}
							else
							{
								MsgBox.ErrorBox("The Service is already installed.");
							}
						}
						else //uninstall
						{
							if (IsServiceInstalled())
							{
								installer.Uninstall(data);
								File.Delete(data.Filename);

								MsgBox.InfoBox("Service uninstalled sucessfully.");
							}
							else
							{
								MsgBox.ErrorBox("The Service is not installed.");
							}
						}
					}
					else
					{
						MsgBox.ErrorBox("Could not construct the installer class.");
					}
				}
				else
				{
					// A missing installer type or any failure sets the process exit code to -1,
					// while a successful run leaves it unchanged.
					ExitCode = -1;
					MsgBox.ErrorBox("There is no service installer type registered.");
				}
			}
			catch (Exception e)
			{
				ExitCode = -1;
				MsgBox.ErrorBox("Error durning operation: " + e.Message);
			}
		}

		/// <summary>
		/// Prints the help text for the command line options.
		/// </summary>
		protected virtual void PrintHelp()
		{
			// A program hosted in another application domain has no entry assembly; the service's
			// own assembly names it then.
			MsgBox.InfoBox(
				string.Format(m_helpTextFormat, Path.GetFileName((Assembly.GetEntryAssembly() ?? GetType().Assembly).CodeBase)));
		}

		private const string m_helpTextFormat =
			"Usage: {0} [options]\n\n" +
			"Options:\n\n" + 

			"/app - Launches the service as a windows application.\n\n" +

			"/install - Installs the Windows service.\n\n" +

			"/uninstall - Uninstalls the Windows service.\n\n" +

			"/? | /help - Shows this help text for command line options.";

		#endregion Protected methods and overloads
		#region Member Variables

		private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ServiceExecutable));

		/// <summary>
		/// Variable indicates if we are running as service or not.
		/// </summary>
		private bool m_asService = true;

		#endregion
	}
}
