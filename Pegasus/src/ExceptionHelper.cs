/*
 * Inspects an exception and its InnerException chain through reflection. One method reports
 * whether every type in the chain is marked serializable, and the other two render exceptions as
 * text for logs. DumpException lists the type name, the full name and every public instance
 * property and field of one exception. DumpExceptionAll walks the chain and joins one such block
 * per exception.
 */
using System;
using System.Reflection;
using System.Text;

using Pegasus.Diagnostics;

namespace Pegasus
{
    /// <summary>
    /// Summary description for ExceptionHelper.
    /// </summary>
    public class ExceptionHelper
    {
        /// <summary>
        /// Try to serialize an exception.  If an inner exception is found
        /// and is not serializable, return false.  Otherwise return true.
        /// </summary>
        /// <param name="e">Exception to serialize</param>
        /// <returns>true if exception is serializable, false if not</returns>
        public static bool IsExceptionSerializable(Exception e)
        {
            ParamCode.AssertNotNull(e, "e");

            // walk exception and inner exceptions and make sure everything can
            // be serialized
            Exception currentEx = e;
            // No serialization is attempted; the answer rests on each runtime type's
            // IsSerializable flag. For example, a serializable outer exception wrapping an inner
            // one whose type lacks [Serializable] returns false at the inner step.
            for (; currentEx != null; currentEx = currentEx.InnerException)
            {
                Type t = currentEx.GetType();
                if (t.IsSerializable == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Make a string from the exception and its inner exceptions.  It
        /// uses the same data as DumpException().
        /// </summary>
        /// <param name="e">Exception to dump</param>
        public static string DumpExceptionAll(Exception e)
        {
            ParamCode.AssertNotNull(e, "e");
            StringBuilder result = new StringBuilder();

            Exception ex = e;
            // Each link gets its own block, outermost first. Because DumpException also prints the
            // InnerException property, an inner exception's text appears inside its parent's block
            // as well as in its own.
            for (; ex != null; ex = ex.InnerException)
            {
                result.Append(DumpException(ex));
            }
            return result.ToString();
        }

        /// <summary>
        /// Make a string from the exception object.  This string can be printed
        /// to debug statements, logging, etc.
        /// </summary>
        /// <param name="e">Exception to dump</param>
        public static string DumpException(Exception e)
        {
            ParamCode.AssertNotNull(e, "e");
            
            StringBuilder result = new StringBuilder();

            Type exceptionType = e.GetType();
            // Inherited public properties such as Message, StackTrace and InnerException are
            // included, because the lookup is not limited to declared members.
            PropertyInfo[] properties =
            exceptionType.GetProperties(
                BindingFlags.Instance |
                BindingFlags.Public);
            result.AppendFormat("{0}\n", exceptionType.Name);
            result.AppendFormat("  Type: {0}\n", exceptionType.FullName);

            if (properties.Length > 0)
            {
                foreach (PropertyInfo prop in properties)
                {
                    // AppendFormat renders each value with ToString, so a null property prints as
                    // an empty value and an InnerException prints its full ToString text. An
                    // exception thrown by a property getter leaves this method.
                    result.AppendFormat("  {0}: {1}\n", prop.Name,
                    prop.GetValue(e, null));
                }
            }
            else
            {
                result.Append("  No public properties for this exception\n");
            }

            // spit out any public fields, too
            FieldInfo[] fields =
            exceptionType.GetFields(
                BindingFlags.Instance | 
                BindingFlags.Public);
            foreach (FieldInfo field in fields)
            {
                result.AppendFormat("  {0}: {1}\n", 
                    field.Name, 
                    field.GetValue(e));
            }
            // The blank line separates blocks when DumpExceptionAll joins them; every line here
            // ends with \n rather than Environment.NewLine.
            result.Append("\n");
            return result.ToString();
        }
    }
}
