/*
 * Drives a ServiceExecutable subclass through RunService and through its FormServiceApplication
 * window, the way a running program would. A WinForms timer started before each test closes every
 * modal form every 200 ms and records its caption in m_closed. This keeps the message boxes and
 * dialogs the runs open from blocking, and lets the test check which ones appeared. The window
 * test checks that log4net and Trace output reach the window's TextTrace box. It also checks that
 * a level chosen in the log4net dialog is set on the logger and restored when a new window opens,
 * then undoes the logging set-up and deletes the stores named after the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Pegasus.Collections.Generic;
using Pegasus.ServiceProcess;
using Pegasus.Windows.Forms.Log4Net;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.ServiceProcess
{
    /// <summary> Runs a ServiceExecutable as a program would, under Xvfb. </summary>
    [TestClass]
    public class ServiceExecutableTest
    {
        private class TestService : ServiceExecutable
        {
            /// <summary>
            /// A new GUID in the service name keeps the stores and names of one run apart from
            /// another's.
            /// </summary>
            public TestService() : base("PegasusTestService" + Guid.NewGuid().ToString("N")) { }
        }

        private TestService m_service = new TestService();
        private List<string> m_closed = new List<string>();
        /// <summary>
        /// A System.Windows.Forms.Timer ticks on the UI thread and only while a message loop runs,
        /// such as the modal loop of a box shown by RunService.
        /// </summary>
        private Timer m_timer = new Timer();

        [TestInitialize]
        public void StartTimer()
        {
            // closes the boxes and dialogs the runs open
            m_timer.Interval = 200;
            m_timer.Tick += delegate
            {
                // The open forms are copied to an array first, because closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Only modal forms are closed, so the non-modal service window in the second
                    // test stays open.
                    if (form.Modal)
                    {
                        m_closed.Add(form.Text);
                        form.Close();
                    }
                }
            };
            m_timer.Start();
        }

        [TestCleanup]
        public void StopTimer()
        {
            m_timer.Dispose();
        }

        [TestMethod]
        public void HelpAndInstallOptions()
        {
            m_service.RunService(new string[] { "/HELP" });
            // Help exits with 0 after showing one box, whose caption is the service name.
            Assert.AreEqual(0, m_service.ExitCode);
            CollectionAssert.AreEqual(new string[] { m_service.ServiceName }, m_closed);

            m_service.RunService(new string[] { "/install" });
            // /install exits with -1 and shows a box captioned with the service name and ' Error';
            // it is the second entry in m_closed because the help box came first.
            Assert.AreEqual(-1, m_service.ExitCode);
            Assert.AreEqual(m_service.ServiceName + " Error", m_closed[1]);
        }

        [TestMethod]
        public void WindowShowsOutputAndKeepsLevels()
        {
            // The concrete Logger is taken so its Level can be read and reset directly.
            Logger logger = (Logger)LogManager.GetLogger("ServiceExecutableTest").Logger;
            // configured before the window opens, as a program's log4net section does
            log4net.Config.BasicConfigurator.Configure(new log4net.Appender.MemoryAppender());
            FormServiceApplication form = new FormServiceApplication(m_service);
            // the stores of the window and of the dialog, all named after the service
            string[] stores = {
                ((DictionaryUserData<string, object>)form.UserData).Filename,
                ((DictionaryApplicationData<string, object>)form.ApplicationData).Filename };
            try
            {
                form.Show();
                LogManager.GetLogger("ServiceExecutableTest").Info("from log4net");
                Trace.WriteLine("from trace");
                // The text is read right after logging with no wait, so the window appends the
                // lines before these calls return; each line ends in a bare line feed.
                string trace = form.Controls["TextTrace"].Text;
                StringAssert.Contains(trace, "INFO  ServiceExecutableTest - from log4net\n");
                StringAssert.Contains(trace, "from trace\n");
                // a logger first used after the window opened shows there too, once
                LogManager.GetLogger("FirstUsedAfterTheWindowOpened").Info("from a new logger");
                trace = form.Controls["TextTrace"].Text;
                // Splitting on the text and subtracting one counts its occurrences; exactly one
                // shows the new logger's output is not written twice.
                Assert.AreEqual(1, trace.Split(new string[] { "from a new logger" }, StringSplitOptions.None).Length - 1);

                // choose WARN in the dialog, which the menu opens and the window saves
                m_timer.Stop();
                // The closing timer was stopped first, or it would close the dialog before the
                // choice is made; this one-shot timer fills in the dialog instead.
                Timer choose = new Timer();
                choose.Tick += delegate
                {
                    choose.Stop();
                    FormConfigLog4Net dialog = Application.OpenForms.OfType<FormConfigLog4Net>().Single();
                    ListView list = dialog.Controls.OfType<ListView>().Single();
                    list.Items.Cast<ListViewItem>().Single(i => i.Text == logger.Name).Selected = true;
                    dialog.Controls.OfType<ComboBox>().Single().SelectedItem = "WARN";
                    ((Button)dialog.AcceptButton).PerformClick();
                };
                choose.Start();
                ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems["MenuConfig"].PerformClick();
                choose.Dispose();
                Assert.AreEqual(Level.Warn, logger.Level);
                form.Close();

                // Clearing the level and opening a new window shows that the window reads the
                // saved WARN back and applies it to the logger.
                logger.Level = null;
                form = new FormServiceApplication(m_service);
                Assert.AreEqual(Level.Warn, logger.Level);
                form.Close();
            }
            finally
            {
                // log4net configuration and Trace listeners are process-wide, so they are undone
                // here even after a failure, or they would carry into later tests.
                logger.Level = null;
                LogManager.GetRepository().ResetConfiguration();
                foreach (TraceListener listener in Trace.Listeners.OfType<ListenerServiceApplication>().ToArray())
                {
                    Trace.Listeners.Remove(listener);
                }
                foreach (string store in stores)
                {
                    // Every file in the stores' folders whose name starts with the service name is
                    // deleted, and the GUID in that name limits this to the files of this run.
                    foreach (string file in Directory.GetFiles(Path.GetDirectoryName(store), m_service.ServiceName + "*"))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
    }
}
