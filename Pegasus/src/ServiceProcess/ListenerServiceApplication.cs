/*
 * Forwards trace output to a form's text display, with Write passing text unchanged to WriteText
 * and WriteLine adding a trailing "\n".
 */
using System.Diagnostics;

namespace Pegasus.ServiceProcess
{
    internal class ListenerServiceApplication : TraceListener
    {
        /// <summary>
        /// Set once by the constructor; a null form makes every write throw.
        /// </summary>
        private FormServiceApplication m_appForm;

        public ListenerServiceApplication(FormServiceApplication appForm)
        {
            m_appForm = appForm;
        }

        public override void Write(string message)
        {
            m_appForm.WriteText(message);
        }

        public override void WriteLine(string message)
        {
            m_appForm.WriteText(message + "\n");
        }
    }
}
