using System.Threading;
using System.Windows.Forms;

namespace Pegasus.Windows.Forms
{
    /// <summary>
    /// Displays a modal dialog on a background thread. Useful for displaying status while doing work on the current thread.
    /// </summary>
    /// <typeparam name="FormType">The type of form to display.</typeparam>
    public class BackgroundDialog<FormType> where FormType : Form, new()
    {
        /// <summary>
        /// Initializes a new instance of the BackgroundDialog class.
        /// </summary>
        public BackgroundDialog()
        {
            // do nothing
        }


        /// <summary>
        /// Gets the form being displayed.
        /// </summary>
        public FormType Form
        {
            get { return m_dialog; }
        }


        /// <summary>
        /// Gets the value for DialogResult.
        /// </summary>
        public DialogResult DialogResult
        {
            get { return m_dialogResult; }
        }


        /// <summary>
        /// Displays the dialog on a background thread and returns once the dialog has been created.
        /// </summary>
        public void ShowDialog()
        {
            // Note:
            //  When the ShowDialog method starts a new thread, it creates and shows the dialog. This thread blocks until the dialog returns.
            //  When the ShowDialog method sees the dialog instantiated, it will return to the caller allowing the caller to do other things.

            // create the thread that will block until the dialog returns
            Thread dialogThread = new Thread(new ParameterizedThreadStart(WorkingThreadProc));
            dialogThread.Name = "Pegasus.Windows.Forms.BackgroundDialog";

            // start the thread
            // this thread will create the new dialog and show it in modal mode
            // when it returns the gets the value of DialogResult
            dialogThread.Start(null);

            // wait for the thread to tell us that we have created the form and are showing it
            m_initializeEvent.WaitOne();
        }


        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public void Close()
        {
            // The form was created on the background thread, so Close is marshalled to that thread
            // through Invoke. Calling this before ShowDialog has returned finds m_dialog still
            // null.
            m_dialog.Invoke(new CloseHandler(m_dialog.Close));
        }


        /// <summary>
        /// Callback used to close the dialog.
        /// </summary>
        private delegate void CloseHandler();


        /// <summary>
        /// Runs on the background thread. The form is created here so that this thread owns it and
        /// runs its modal message loop.
        /// </summary>
        private void WorkingThreadProc(object arg)
        {
            // create the form
            m_dialog = new FormType();

            // once ShowDialog has created the window, set the event to tell
            // blocked ShowDialog method we are now showing it
            m_dialog.HandleCreated += delegate { m_initializeEvent.Set(); };

            // show the mode dialog.
            // this call will block until the dialog returns
            m_dialogResult = m_dialog.ShowDialog();
        }


        /// <summary>
        /// Written by the background thread only after the dialog closes. Until then it holds the
        /// default value.
        /// </summary>
        private DialogResult m_dialogResult;
        private FormType m_dialog = null;
        /// <summary>
        /// Starts unsignalled, so the waiting ShowDialog call is released only once the form's
        /// window exists.
        /// </summary>
        private AutoResetEvent m_initializeEvent = new AutoResetEvent(false);
    }
}
