/*
 * Guards method arguments with checks that, on failure, write a message to Trace and throw an
 * ArgumentException. Every public check is marked Conditional("TRACE"), so calls and their
 * argument expressions are dropped from callers compiled without the TRACE symbol. Most overloads
 * format one of the shared message constants through WriteLineAndThrow, passing a skip count of 1
 * so the reported location is the caller of the check. The Guid, IPAddress, null-or-not-empty and
 * range checks build their own message inline from a StackFrame one level up. An optional format
 * and arguments add detail after the fixed text.
 */
using System;
using System.Text;
using System.Net;
using System.Diagnostics;

namespace Pegasus.Diagnostics
{
    /// <summary>
    /// Parameter checking code
    /// </summary>
    public class ParamCode
    {
        /// <summary>
        /// Shared message templates: {0} receives the parameter name and {1} the location text
        /// built from the stack frame.
        /// </summary>
        const string AssertText = "Parameter {0} condition failed at {1}";
        const string AssertNullText = "Parameter {0} is not null, at {1}";
        const string AssertNotNullText = "Parameter {0} is null, at {1}";
        const string AssertNotEmptyStringText = "String parameter {0} is null or empty, at {1}";

        /// <summary>
        /// Nothing happens when the condition holds; otherwise a message is traced and an
        /// ArgumentException thrown. With TRACE undefined in the calling build, the call is removed
        /// and no check runs.
        /// </summary>
        [Conditional("TRACE")]
        public static void Assert(bool condition, string paramName) {
            if (!condition)
                WriteLineAndThrow(AssertText, paramName, 1, null);
        }

        [Conditional("TRACE")]
        public static void Assert(bool condition, string paramName, string messageFormat, params object[] args)
        {
            // The caller's format and args are appended after the fixed text; for example,
            // messageFormat "count={0}" with args 3 adds " count=3".
            if (!condition)
                WriteLineAndThrow(AssertText, paramName, 1, messageFormat, args);
        }

        [Conditional("TRACE")]
        public static void AssertNull(object obj, string paramName) {
            if (obj != null)
                WriteLineAndThrow(AssertNullText, paramName, 1, null);
        }

        [Conditional("TRACE")]
        public static void AssertNull(object obj, string paramName, string messageFormat, params object[] args)
        {
            if (obj != null)
                WriteLineAndThrow(AssertNullText, paramName, 1, messageFormat, args);
        }

        [Conditional("TRACE")]
        public static void AssertNotNull(object obj, string paramName) {
            if (obj == null)
                WriteLineAndThrow(AssertNotNullText, paramName, 1, null);
        }

        [Conditional("TRACE")]
        public static void AssertNotNull(object obj, string paramName, string messageFormat, params object[] args)
        {
            if (obj == null)
                WriteLineAndThrow(AssertNotNullText, paramName, 1, messageFormat, args);
        }

        [Conditional("TRACE")]
        public static void AssertNotEmpty(string str, string paramName) {
            // Fails for both null and a zero-length string; a string of only spaces passes.
            if (string.IsNullOrEmpty(str))
                WriteLineAndThrow(AssertNotEmptyStringText, paramName, 1, null);
        }

        [Conditional("TRACE")]
        public static void AssertNotEmpty(string str, string paramName, string messageFormat, params object[] args)
        {
            if (string.IsNullOrEmpty(str))
                WriteLineAndThrow(AssertNotEmptyStringText, paramName, 1, messageFormat, args);
        }

        [Conditional("TRACE")]
        public static void AssertNotEmpty(Guid guid, string paramName)
        {
            if (Guid.Empty.Equals(guid)) {
               string message = string.Format("GUID parameter {0} is empty, at {1}", paramName, TraceDumper.GetCallingMethod(new StackFrame(1, true)));
               Trace.WriteLine(message);
               throw new ArgumentException(message);
            }
        }

        [Conditional("TRACE")]
        public static void AssertNotEmpty(IPAddress ipAddress, string paramName)
        {
            // A null address and IPAddress.None both fail; any other address, including
            // IPAddress.Any or loopback, passes.
            if (ipAddress == null || IPAddress.None.Equals(ipAddress)) {
                string message = string.Format("IPAddress parameter {0} is null or empty (IPAddress.None), at {1}" , paramName, TraceDumper.GetCallingMethod(new StackFrame(1, true)));
                     Trace.WriteLine(message);
                throw new ArgumentException(message);
            }
        }

        [Conditional("TRACE")]
        public static void AssertNullOrNotEmpty(string str, string paramName) {
            // Only a non-null, zero-length string fails; null passes, which is what separates this
            // check from AssertNotEmpty.
            if (str != null && str.Length == 0) {
                string message = string.Format(AssertNotEmptyStringText, paramName, TraceDumper.GetCallingMethod(new StackFrame(1, true)));
                Trace.WriteLine(message);
                throw new ArgumentException(message);
            }
        }

        [Conditional("TRACE")]
        public static void AssertRange(int value, int min, int max, string paramName)
        {
            // Bounds are inclusive: with min 0 and max 10, the values 0 and 10 pass, while -1 or
            // 11 throw.
            if (value < min || value > max)
            {
                string message = string.Format("Int32 parameter {0} is out of range {1} < {2} < {3}, at {4}",
                    paramName, min, value, max, TraceDumper.GetCallingMethod(new StackFrame(1, true)));
                Trace.WriteLine(message);
                throw new ArgumentException(message);
            }
        }

        [Conditional("TRACE")]
        public static void AssertRange(long value, long min, long max, string paramName)
        {
            if (value < min || value > max)
            {
                string message = string.Format("Long parameter {0} is out of range {1} < {2} < {3}, at {4}",
                    paramName, min, value, max, TraceDumper.GetCallingMethod(new StackFrame(1, true)));
                Trace.WriteLine(message);
                throw new ArgumentException(message);
            }
        }

        [Conditional("TRACE")]
        public static void AssertRange(double value, double min, double max, string paramName)
        {
            if (value < min || value > max)
            {
                string message = string.Format("Double parameter {0} is out of range {1} < {2} < {3}, at {4}",
                    paramName, min, value, max, TraceDumper.GetCallingMethod(new StackFrame(1, true)));
                Trace.WriteLine(message);
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Builds the message from the template, the location and the optional caller detail,
        /// traces it, then throws; it never returns normally.
        /// </summary>
        private static void WriteLineAndThrow(string parameterMessage, string paramName, int skipStackFrames, string messageFormat, params object[] args)
        {
            StringBuilder actualMessageFormat = new StringBuilder();
            // The frame index is skipStackFrames + 1 because this method adds its own frame. With
            // callers passing 1, frame 0 is this method, frame 1 the public check and frame 2 the
            // code that called the check, whose location fills {1}.
            actualMessageFormat.AppendFormat(
                parameterMessage,
                paramName,
                TraceDumper.GetCallingMethod(new StackFrame(skipStackFrames + 1, true)));

            // A null or empty messageFormat adds nothing and args are ignored; otherwise a single
            // space separates the fixed text from the formatted detail.
            if (!string.IsNullOrEmpty(messageFormat))
            {
                actualMessageFormat.Append(" ");
                actualMessageFormat.AppendFormat(messageFormat, args);
            }
            string message = actualMessageFormat.ToString();
            // Tracing happens before the throw, so the message reaches trace listeners even if the
            // caller catches the exception.
            Trace.WriteLine(message);
            throw new ArgumentException(message);
        }
    }
}
