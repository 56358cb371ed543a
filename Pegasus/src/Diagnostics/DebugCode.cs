/*
 * Wraps System.Diagnostics.Debug with static assert, exception-dump and formatted write helpers,
 * and sends everything to the shared Debug listeners. Every public helper except the settings
 * properties carries [Conditional("DEBUG")], so call sites built without DEBUG drop the call and
 * never evaluate its arguments. A failed assert builds a message, either from the caller's format
 * string or from fixed text plus the calling method taken from stack frame 1. It passes that
 * message to AssertFailed, which writes the line and then raises Debug.Fail when
 * UserInterfaceOnAssertFailure is set. The write helpers catch their own errors and rethrow them
 * wrapped only when ThrowWriteExceptions is true, while the indent, flush and listener members
 * pass straight through to Debug's process-wide state.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace Pegasus.Diagnostics
{
    /// <summary>
    /// Debug and tracing wrapper.  Provides nice debug code with Assert code, Write lines
    /// and debug tracing.
    /// </summary>
    /// <remarks>
    /// This class is marked as obsolete to encourage transition to Log4Net API
    /// </remarks>
    [Obsolete("Use Log4Net API in place of DebugCode", false)]
    public class DebugCode
    {
        // toggle this boolean to throw any exceptions that occur in the
        // write calls.
        static private bool s_throwWriteExceptions = false;

        /// <summary>
        /// AssertFailed reads this after the message is written; false limits a failed assert to a
        /// plain Debug line with no Debug.Fail call.
        /// </summary>
        static private bool s_userInterfaceOnAssertFailure = true;

        /// <summary>
        /// Runs once before the first use of any DebugCode member, so from then on every Debug
        /// write is flushed to the listeners at once unless AutoFlush is later switched off.
        /// </summary>
        static DebugCode()
        {
            System.Diagnostics.Debug.AutoFlush = true;
        }

        /// <summary>
        /// Not conditional, so it exists in every build. Only Write, WriteLine, WriteIf,
        /// WriteLineIf and ExceptionIf consult it; the Assert, Fail and Exception helpers let their
        /// errors through regardless.
        /// </summary>
        static public bool ThrowWriteExceptions
        {
            get { return s_throwWriteExceptions; }
            set { s_throwWriteExceptions = value; }
        }

        /// <summary>
        /// Passes through to Debug.IndentLevel, so the level is shared by all Debug output in the
        /// process rather than kept per caller; Indent and Unindent below move it by one.
        /// </summary>
        static public int IndentLevel
        {
            get { return System.Diagnostics.Debug.IndentLevel; }
            set { System.Diagnostics.Debug.IndentLevel = value; }
        }

        /// <summary>
        /// Spaces per indent level, also Debug's own setting; with IndentSize 4 and IndentLevel 2,
        /// each written line starts with eight spaces.
        /// </summary>
        static public int IndentSize
        {
            get { return System.Diagnostics.Debug.IndentSize; }
            set { System.Diagnostics.Debug.IndentSize = value; }
        }

        /// <summary>
        /// The same flag the static constructor sets to true; turning it off leaves output buffered
        /// until Flush is called.
        /// </summary>
        static public bool AutoFlush
        {
            get { return Debug.AutoFlush; }
            set { Debug.AutoFlush = value; }
        }

        /// <summary>
        /// Checked on each failed assert, so a change takes effect at the next failure.
        /// </summary>
        static public bool UserInterfaceOnAssertFailure
        {
            get { return s_userInterfaceOnAssertFailure; }
            set { s_userInterfaceOnAssertFailure = value; }
        }

        /// <summary>
        /// Returns Debug's live listener collection, so listeners added or removed here change
        /// where all Debug output, failed asserts included, is sent.
        /// </summary>
        static public TraceListenerCollection Listeners
        {
            get { return Debug.Listeners; }
        }

        /// <summary>
        /// Always reports a failure; the formatted message goes to AssertFailed with no stack
        /// location added. A format string with more placeholders than args throws FormatException
        /// to the caller, because nothing here catches it.
        /// </summary>
        [Conditional("DEBUG")]
        static public void Fail(string messageFormat, params object[] args)
        {
            string message = String.Format(messageFormat, args);
            AssertFailed(message);
        }

        /// <summary>
        /// StackFrame(1, true) skips this method's own frame, so the reported location is the code
        /// that called Assert, with file and line data when symbols are present.
        /// </summary>
        [Conditional("DEBUG")]
        static public void Assert(bool condition)
        {
            if (condition == false)
            {
                string message =
                    String.Format("Assert failed at {0}",
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }

        /// <summary>
        /// The caller's text replaces the default message, so no calling-method location is added;
        /// formatting runs only after the condition has failed.
        /// </summary>
        [Conditional("DEBUG")]
        static public void Assert(bool condition, string messageFormat, params object[] args)
        {
            if (condition == false)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Fires when obj is non-null; the message names the caller through stack frame 1, as in
        /// Assert.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertNull(object obj)
        {
            if (obj != null)
            {
                string message =
                    String.Format("Assert failed, object has a value, at {0}",
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }

        [Conditional("DEBUG")]
        static public void AssertNull(object obj, string messageFormat, params object[] args)
        {
            if (obj != null)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Counterpart of AssertNull: fires only when obj is null.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertNotNull(object obj)
        {
            if (obj == null)
            {
                string message =
                    String.Format("Assert failed, object is null, at {0}",
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }

        [Conditional("DEBUG")]
        static public void AssertNotNull(object obj, string messageFormat, params object[] args)
        {
            if (obj == null)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Fires for both null and a zero-length string; a string of spaces has a length above zero
        /// and passes.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertNotEmpty(string str)
        {
            if (str == null || str.Length == 0)
            {
                string message =
                    String.Format("Assert failed, string is null or empty, at {0}",
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }

        [Conditional("DEBUG")]
        static public void AssertNotEmpty(string str, string messageFormat, params object[] args)
        {
            if (str == null || str.Length == 0)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Fires for Guid.Empty, which is also the value of default(Guid) and new Guid(), so an
        /// unassigned Guid field trips it.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertNotEmpty(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                string message =
                    String.Format("Assert failed, guid is empty, at {0}",
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }
        
        [Conditional("DEBUG")]
        static public void AssertNotEmpty(Guid guid, string messageFormat, params object[] args)
        {
            if (guid == Guid.Empty)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// The short-circuit || fires on null first, so the == comparison with IPAddress.None only
        /// runs on a real instance.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertNotEmpty(IPAddress ipAddress)
        {
            if (ipAddress == null || ipAddress == IPAddress.None)
            {
                string message =
                    String.Format("Assert failed, IPAddress is none, at {0}",
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }
        
        [Conditional("DEBUG")]
        static public void AssertNotEmpty(IPAddress ipAddress, string messageFormat, params object[] args)
        {
            if (ipAddress == null || ipAddress == IPAddress.None)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// DateTime.MinValue equals default(DateTime), so a DateTime field that was never assigned
        /// trips this check.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertNotEmpty(DateTime date)
        {
            if (date == DateTime.MinValue)
            {
                string message =
                    String.Format("Assert failed, DateTime is 1/1/1, at {0}",
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }
        
        [Conditional("DEBUG")]
        static public void AssertNotEmpty(DateTime date, string messageFormat, params object[] args)
        {
            if (date == DateTime.MinValue)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Bounds are inclusive: with min 1 and max 10, the values 1 and 10 pass while 0 and 11
        /// fail. The message prints min, value and max in that order, for example "int out of range
        /// 1 &lt; 11 &lt; 10".
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertRange(int value, int min, int max)
        {
            if (value < min || value > max)
            {
                string message =
                    String.Format("Assert failed, int out of range {0} < {1} < {2}, at {3}",
                    min, value, max,
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }

        [Conditional("DEBUG")]
        static public void AssertRange(int value, int min, int max, string messageFormat, params object[] args)
        {
            if (value < min || value > max)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Same inclusive check as the int overload, kept separate so long values are not narrowed.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertRange(long value, long min, long max)
        {
            if (value < min || value > max)
            {
                string message =
                    String.Format("Assert failed, long out of range {0} < {1} < {2}, at {3}",
                    min, value, max,
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }

        [Conditional("DEBUG")]
        static public void AssertRange(long value, long min, long max, string messageFormat, params object[] args)
        {
            if (value < min || value > max)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Inclusive like the other overloads; a NaN value compares false against both bounds and
        /// so never fires.
        /// </summary>
        [Conditional("DEBUG")]
        static public void AssertRange(double value, double min, double max)
        {
            if (value < min || value > max)
            {
                string message =
                    String.Format("Assert failed, double out of range {0} < {1} < {2}, at {3}",
                    min, value, max,
                    TraceDumper.GetCallingMethod(new StackFrame(1, true)));

                AssertFailed(message);
            }
        }

        [Conditional("DEBUG")]
        static public void AssertRange(double value, double min, double max, string messageFormat, params object[] args)
        {
            if (value < min || value > max)
            {
                string message = String.Format(messageFormat, args);

                AssertFailed(message);
            }
        }

        /// <summary>
        /// Unlike ExceptionIf, no try/catch surrounds the write, so an error while building or
        /// writing the dump reaches the caller whatever ThrowWriteExceptions says.
        /// </summary>
        [Conditional("DEBUG")]
        static public void Exception(Exception e)
        {
            Debug.Write(TraceDumper.BuildDumpException(1, e, null));
        }

        [Conditional("DEBUG")]
        static public void Exception(Exception e, string messageFormat, params object[] args)
        {
            Debug.Write(TraceDumper.BuildDumpException(1, e, messageFormat, args));
        }

        /// <summary>
        /// The dump is built only when the condition is true. Any failure while building or writing
        /// it is dropped unless ThrowWriteExceptions is set; in that case it is rethrown wrapped,
        /// with the original as InnerException.
        /// </summary>
        [Conditional("DEBUG")]
        static public void ExceptionIf(bool condition, Exception e)
        {
            try
            {
                if (condition == true)
                {
                    Debug.Write(TraceDumper.BuildDumpException(1, e, null));
                }
            }
            catch (Exception exception)
            {
                if (s_throwWriteExceptions)
                {
                    throw new Exception("Debug write exception", exception);
                }
            }
        }

        [Conditional("DEBUG")]
        static public void ExceptionIf(bool condition, Exception e, string messageFormat, params object[] args)
        {
            try
            {
                if (condition == true)
                {
                    Debug.Write(TraceDumper.BuildDumpException(1, e, messageFormat, args));
                }
            }
            catch (Exception exception)
            {
                if (s_throwWriteExceptions)
                {
                    throw new Exception("Debug write exception", exception);
                }
            }
        }

        /// <summary>
        /// String.Format runs inside the try, so a malformed format string or a missing argument is
        /// caught here and surfaces only when ThrowWriteExceptions is true.
        /// </summary>
        [Conditional("DEBUG")]
        static public void Write(string messageFormat, params object[] args)
        {
            try
            {
                Debug.Write(String.Format(messageFormat, args));
            }
            catch (Exception exception)
            {
                if (s_throwWriteExceptions)
                {
                    throw new Exception("Debug write exception", exception);
                }
            }
        }

        /// <summary>
        /// Writing an empty string through WriteLine yields just a line terminator.
        /// </summary>
        [Conditional("DEBUG")]
        static public void WriteLine()
        {
            Debug.WriteLine(String.Empty);
        }

        [Conditional("DEBUG")]
        static public void WriteLine(string messageFormat, params object[] args)
        {
            try
            {
                // Debug.WriteLine appends the line terminator and applies the current IndentLevel.
                Debug.WriteLine(String.Format(messageFormat, args));
            }
            catch (Exception exception)
            {
                if (s_throwWriteExceptions)
                {
                    throw new Exception("Debug write exception", exception);
                }
            }
        }

        /// <summary>
        /// The condition is tested before formatting, so a false condition costs no String.Format
        /// call.
        /// </summary>
        [Conditional("DEBUG")]
        static public void WriteIf(bool condition, string messageFormat, params object[] args)
        {
            try
            {
                if (condition == true)
                {
                    Debug.Write(String.Format(messageFormat, args));
                }
            }
            catch (Exception exception)
            {
                if (s_throwWriteExceptions)
                {
                    throw new Exception("Debug write exception", exception);
                }
            }
        }

        [Conditional("DEBUG")]
        static public void WriteLineIf(bool condition, string messageFormat, params object[] args)
        {
            try
            {
                if (condition == true)
                {
                    Debug.WriteLine(String.Format(messageFormat, args));
                }
            }
            catch (Exception exception)
            {
                if (s_throwWriteExceptions)
                {
                    throw new Exception("Debug write exception", exception);
                }
            }
        }

        /// <summary>
        /// Pushes buffered output to every listener; only needed when AutoFlush has been turned
        /// off.
        /// </summary>
        [Conditional("DEBUG")]
        static public void Flush()
        {
            Debug.Flush();
        }

        /// <summary>
        /// Raises the shared Debug.IndentLevel by one; each Indent needs a matching Unindent, or
        /// later output stays shifted.
        /// </summary>
        [Conditional("DEBUG")]
        static public void Indent()
        {
            Debug.Indent();
        }       

        [Conditional("DEBUG")]
        static public void Unindent()
        {
            Debug.Unindent();
        }
         
        /// <summary>
        /// The single exit for every failed assert. The WriteLine comes first so the message
        /// reaches the listeners even when Debug.Fail is skipped. Debug.Fail then hands the same
        /// message to the listeners' Fail handling, where the default listener may show an
        /// assertion dialog.
        /// </summary>
        static private void AssertFailed(string message)
        {
            Debug.WriteLine(message);
            if (s_userInterfaceOnAssertFailure)
            {
                Debug.Fail(message);
            }
        }
    }

}
