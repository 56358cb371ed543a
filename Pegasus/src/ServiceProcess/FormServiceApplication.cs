/*
 * Shows a service in a window: the constructor disables the Pause and Shutdown menu items when the
 * service lacks that support, then wires trace and log4net output to a listener and an appender
 * that are given this form, and writes start and process id lines to the text box. Menu clicks
 * forward to the service's FireOnPause, FireOnContinue and FireOnShutdown, and Exit and Shutdown
 * close the form with different DialogResult values. Logger levels are kept in UserData under
 * "Logger:" keys, restored during setup and saved each time the configuration dialog closes.
 */
using System;
using log4net;
using System.Windows.Forms;
using log4net.Config;
using log4net.Core;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Pegasus.Windows.Forms.Log4Net;
using System.Security.Principal;
using System.Diagnostics;
using System.ServiceProcess;

namespace Pegasus.ServiceProcess
{
    /// <summary>
    /// Implements a Forms based service application for the
    /// Pegasus.ServiceProcess.ServiceExecutable class.  This
    /// class cannot be inherited.
    /// </summary>
    internal partial class FormServiceApplication : Pegasus.Windows.Forms.FormEx
    {
        /// <summary>
        /// Prefix of the UserData keys that hold logger levels; the text after the colon is the
        /// logger name, so logger "App.Data" is stored under "Logger:App.Data".
        /// </summary>
        private const string LOGGER_PREFIX = "Logger:";
        /// <summary>
        /// Key of the root logger's level, checked before any split so the root is not looked up as
        /// a logger named "Root".
        /// </summary>
        private const string LOGGER_ROOT = "Logger:Root";
        /// <summary>
        /// Matches the signature of AppendText, so the call can be handed to Invoke and run on the
        /// form's thread.
        /// </summary>
        private delegate void AppendTextHandler(string text);
        private ServiceExecutable m_service;
        private ServiceApplicationAppender m_appAppender;
        private AppendTextHandler m_textHandler;
        private ILog m_log = LogManager.GetLogger(typeof(FormServiceApplication));
 
        /// <summary>
        /// Initializes an instance of the FormServiceApplication class.
        /// </summary>
        /// <param name="service">The service.</param>
        public FormServiceApplication(ServiceExecutable service)
            : base(service.ServiceName + "DebugModeSettings")
        {
            m_log.Debug("FormServiceApplication()");
            m_service = service;
            // Created before SetupLogging, which attaches it, and kept for the configuration
            // dialog.
            m_appAppender = new ServiceApplicationAppender(this);
            // Must run before MenuPause, MenuShutdown or TextTrace are touched, because they are
            // null until then.
            InitializeComponent();
            this.Text = m_service.ServiceName;

            if (!m_service.CanPauseAndContinue)
            {
                MenuPause.Enabled = false;
                MenuPause.ToolTipText = "This service does not support Pause and Continue.  " +
                    "To enable this feature you must set the CanPauseAndContinue property to True.";
            }
            if (!m_service.CanShutdown)
            {
                MenuShutdown.Enabled = false;
                MenuShutdown.ToolTipText = "This service does not support system Shutdown.  " +
                    "To enable this feature you must set the CanShutdown property to True.";
            }           

            // hook up logging to this form
            SetupLogging();

            // prepare to write trace messages to our text box.
            m_textHandler = new AppendTextHandler(TextTrace.AppendText);
            TextTrace.AppendText(string.Format("{0} Started at {1}\n",
                m_service.ServiceName, DateTime.Now));
            TextTrace.AppendText(string.Format("{0} Process Id {1}\n",
                m_service.ServiceName, Process.GetCurrentProcess().Id));
        }

        //====================================================================
        // EVENT REDIRECTION
        //====================================================================
        private void MenuPause_Click(object sender, EventArgs args)
        {
            // The menu text holds the pause state: "Pause Service" means running, so the first
            // click pauses and relabels to "Resume Service", and the next click continues.
            if (MenuPause.Text.StartsWith("Pause"))
            {
                MenuPause.Text = "Resume Service";
                this.Text = m_service.ServiceName + " (Paused)";
                m_service.FireOnPause();
            }
            else
            {
                MenuPause.Text = "Pause Service";
                this.Text = m_service.ServiceName;
                m_service.FireOnContinue();
            }
        }

        private void MenuConfig_Click(object sender, EventArgs args)
        {
            FormConfigLog4Net form = new FormConfigLog4Net(m_service.ServiceName, m_appAppender);
            form.ShowDialog(this);
            form.Dispose();
            // Runs after the dialog closes, so levels changed in it are written to user data at
            // once rather than only when the form closes.
            SaveLogLevels();
        }

        private void MenuShutdown_Click(object sender, EventArgs args)
        {
            m_service.FireOnShutdown();
            // Shutdown closes with Cancel and Exit with OK, so the two ways of closing can be told
            // apart.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        
        private void MenuExit_Click(object sender, EventArgs args)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        internal void WriteText(string text)
        {
            // Nothing is written after disposal or before the window handle exists, since Invoke
            // and AppendText need the handle.
            if (!this.IsDisposed && this.IsHandleCreated)
            {
                if (this.InvokeRequired)
                {
                    // invoke the methods on the form's thread
                    this.Invoke(m_textHandler, new object[] { text });
                }
                else
                {
                    TextTrace.AppendText(text);
                    TextTrace.ScrollToCaret();
                }
            }
        }

        //====================================================================
        // LOGGING METHODS
        //====================================================================
        #region Private Logging Methods

        private void SetupLogging()
        {
            // hook up the trace listener
            Trace.Listeners.Add(new ListenerServiceApplication(this));

            // hook up Log4Net
            if (LogManager.GetRepository().Configured)
            {
                // hookup to the root, which every logger passes its lines up to, also one
                // first used later, and to the configured loggers that do not pass them up
                ((Hierarchy)LogManager.GetRepository()).Root.AddAppender(m_appAppender);
                ILogger[] loggers = LogManager.GetRepository().GetCurrentLoggers();
                foreach (ILogger logger in loggers)
                {
                    Logger l = logger as Logger;
                    if (l != null && !l.Additivity)
                    {
                        try
                        {
                            // Its lines stop before the root, so it gets the appender itself.
                            l.AddAppender(m_appAppender);
                        }
                        catch (NotSupportedException)
                        {
                            // Logged as a warning so setup goes on with the remaining loggers.
                            m_log.Warn("Unable to add appender.");
                        }
                    }
                }
            }
            else
            {
                // With no configuration, the root gets this appender, so all log output goes to
                // the form.
                BasicConfigurator.Configure(m_appAppender);
            }

            // Runs after the appenders are attached, so saved levels replace the configured ones.
            LoadLogLevels();
        }

        /// <summary>
        /// Loads the log levels from user data.
        /// </summary>
        private void LoadLogLevels()
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            // Keys without the prefix, such as the window settings, are skipped.
            foreach (string key in this.UserData.Keys)
            {
                if (key.StartsWith(LOGGER_PREFIX))
                {
                    Logger logger;
                    if (key == LOGGER_ROOT)
                    {
                        logger = hierarchy.Root;
                    }
                    else
                    {
                        // Takes the text between the first and second colon: "Logger:App.Data"
                        // gives "App.Data".
                        string name = key.Split(':')[1];
                        logger = hierarchy.GetLogger(name) as Logger;
                    }

                    if (logger != null)
                    {
                        // A null stored level, saved for loggers with no own level, stays null.
                        string levelName = (string)this.UserData[key];
                        // The stored name is mapped back to a Level through the repository's
                        // LevelMap.
                        logger.Level = levelName != null ? hierarchy.LevelMap[levelName] : null;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the log levels to user data.
        /// </summary>
        private void SaveLogLevels()
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            // save the root logger level
            Logger root = hierarchy.Root;
            // Root's level is saved under its own key, apart from the loop's logger list.
            this.UserData[LOGGER_ROOT] = root.Level.Name;
            
            // now save any custom log levels
            ILogger[] loggers = hierarchy.GetCurrentLoggers();
            foreach (ILogger current in loggers)
            {
                Logger logger = current as Logger;
                if (logger != null)
                {
                    string level = null;
                    if (logger.Level != null)
                    {
                        level = logger.Level.Name;
                    }
                    // Null is stored for loggers without their own level, so a later load sets
                    // them back to null instead of leaving an old level.
                    UserData[LOGGER_PREFIX + logger.Name] = level;
                }
            }

            // Writes the store immediately instead of waiting for the save in OnClosed.
            this.SaveUserData();
        }
        #endregion
    }
}
