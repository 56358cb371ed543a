/*
 * Wraps MessageBox.Show in static helpers for error, information and yes/no dialogs that share two
 * captions held in static fields. The static constructor derives both captions from the entry
 * assembly's name, and the caption properties let callers replace them afterwards. Every helper
 * checks its arguments with ParamCode before building the text, and each format overload runs
 * string.Format and passes the result to the plain-message overload of the same kind.
 */
using System;

using System.Windows.Forms;

using Pegasus.Diagnostics;

namespace Pegasus.Windows.Forms
{
    /// <summary>
    /// Provides helper methods for retrieving information from the user.
    /// </summary>
    public class MsgBox
    {
        #region Caption property setters

        /// <summary>
        /// Sets the dialog box caption displayed on error dialogs.
        /// </summary>
        public static string ErrorCaption
        {
            get { return s_errorCaption; }
            set { ParamCode.AssertNotEmpty(value, "ErrorCaption");
                s_errorCaption = value;
            }
        }

        /// <summary>
        /// Sets the dialog box caption displayed on informational dialogs.
        /// </summary>
        public static string NonErrorCaption
        {
            get { return s_nonErrorCaption; }
            set { ParamCode.AssertNotEmpty(value, "NonErrorCaption");
                s_nonErrorCaption = value;
            }
        }
        
        #endregion
        
        #region Displays a dialog box.

        /// <summary>
        /// Displays an error message box.
        /// </summary>
        /// <param name="msg"></param>
        public static void ErrorBox(string msg)
        {
            ParamCode.AssertNotEmpty(msg, "msg");

            // Errors use s_errorCaption with the error icon, while InfoBox and YesNoBox use
            // s_nonErrorCaption.
            MessageBox.Show(msg, s_errorCaption,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Displays an error message box.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments to format.</param>
        public static void ErrorBox(string format, params object[] args)
        {
            ParamCode.AssertNotEmpty(format, "format");
            ParamCode.AssertNotNull(args, "args");

            // A call with only a message binds to ErrorBox(string) rather than this params
            // overload, so literal braces in a plain message never reach string.Format.
            ErrorBox(string.Format(format, args));
        }

        /// <summary>
        /// Displays an error message box.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="e"></param>
        public static void ErrorBox(string msg, Exception e)
        {
            ParamCode.AssertNotEmpty(msg, "msg");
            ParamCode.AssertNotNull(e, "e");

            // Example: msg "Save failed" with an exception whose Message is "Access denied" gives
            // "Save failed: Access denied", a blank line, then the stack trace. An exception that
            // was never thrown has a null StackTrace, which string.Format writes as nothing.
            string text = string.Format("{0}: {1}\n\n{2}",
                msg, e.Message, e.StackTrace);

            MessageBox.Show(text, s_errorCaption,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Displays an error message box.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="e">The exception to append.</param>
        /// <param name="args">The arguments to format.</param>
        public static void ErrorBox(string format, Exception e, params object[] args)
        {
            ParamCode.AssertNotEmpty(format, "format");
            ParamCode.AssertNotNull(e, "e");
            ParamCode.AssertNotNull(args, "args");

            // ErrorBox("x", ex) binds to ErrorBox(string, Exception), not to this overload,
            // because the non-params form is preferred; this overload is reached only when format
            // arguments follow the exception.
            ErrorBox(string.Format(format, args), e);
        }

        /// <summary>
        /// Displays an information message box with OK button.
        /// </summary>
        /// <param name="msg"></param>
        public static void InfoBox(string msg)
        {
            ParamCode.AssertNotEmpty(msg, "msg");

            MessageBox.Show(msg, s_nonErrorCaption,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Displays an information message box with OK button.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments to format.</param>
        public static void InfoBox(string format, params object[] args)
        {
            ParamCode.AssertNotEmpty(format, "format");
            ParamCode.AssertNotNull(args, "args");

            // The formatted text is checked again by InfoBox(string), so a format that produces an
            // empty string goes through AssertNotEmpty there.
            InfoBox(string.Format(format, args));
        }

        #endregion

        #region Displays a confirmation dialog box.

        /// <summary>
        /// Displays a Yes/No dialog box requesting confirmation.
        /// </summary>
        /// <param name="msg"></param>
        public static bool YesNoBox(string msg)
        {
            ParamCode.AssertNotEmpty(msg, "msg");

            DialogResult result = MessageBox.Show(msg, s_nonErrorCaption,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            // Only an explicit Yes returns true; every other DialogResult returns false.
            if (result == DialogResult.Yes)
                return true;
            return false;
        }

        /// <summary>
        /// Displays a Yes/No dialog box requesting confirmation.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments to format.</param>
        public static bool YesNoBox(string format, params object[] args)
        {
            ParamCode.AssertNotEmpty(format, "format");
            ParamCode.AssertNotNull(args, "args");

            return YesNoBox(string.Format(format, args));
        }

        #endregion

        #region Private fields

        private static string s_errorCaption;
        private static string s_nonErrorCaption;

        #endregion

        #region Private methods

        static MsgBox()
        {
            // These first values are replaced below. The try block either sets the assembly name
            // or falls back to "Application".
            s_errorCaption = "Error";
            s_nonErrorCaption = "";

            try
            {
                // GetEntryAssembly can return null, for example when the process was not started
                // from a managed executable, and the resulting exception is caught below.
                s_nonErrorCaption = System.Reflection.Assembly.GetEntryAssembly().GetName().Name.Trim();
            }
            catch
            {
                s_nonErrorCaption = "Application";
            }

            // Example: an entry assembly named Editor gives captions "Editor" and "Editor Error".
            // An empty name gives "" and, after Trim, "Error".
            s_errorCaption = s_nonErrorCaption + " Error";
            s_errorCaption = s_errorCaption.Trim();
        }

        #endregion
    }
}
