using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Pegasus.Diagnostics
{
    /// <summary>
    /// Builds the caller locations and exception texts written by the trace and parameter code.
    /// </summary>
    public class TraceDumper
    {
        /// <summary>
        /// Get the method of a stack frame as Namespace.Type.Method().
        /// </summary>
        /// <param name="frame">The frame of the calling method</param>
        public static string GetCallingMethod(StackFrame frame)
        {
            MethodBase method = frame != null ? frame.GetMethod() : null;
            if (method == null)
            {
                return "(unknown method)";
            }

            Type type = method.DeclaringType;
            return string.Format("{0}.{1}()", type != null ? type.FullName : string.Empty, method.Name);
        }

        /// <summary>
        /// Build the text of an exception: the formatted message, the calling location
        /// and the dump of the exception with its inner exceptions.
        /// </summary>
        /// <param name="skipFrames">Frames to skip above this method to reach the caller</param>
        /// <param name="e">The exception to dump</param>
        /// <param name="messageFormat">Message format</param>
        /// <param name="args">Message arguments</param>
        public static string BuildDumpException(int skipFrames, Exception e, string messageFormat, params object[] args)
        {
            StringBuilder dump = new StringBuilder();
            if (!string.IsNullOrEmpty(messageFormat))
            {
                dump.AppendFormat(messageFormat, args);
                dump.AppendLine();
            }

            dump.AppendFormat("at {0}", GetCallingMethod(new StackFrame(skipFrames + 1, true)));
            dump.AppendLine();

            if (e != null)
            {
                dump.Append(ExceptionHelper.DumpExceptionAll(e));
            }
            return dump.ToString();
        }
    }
}
