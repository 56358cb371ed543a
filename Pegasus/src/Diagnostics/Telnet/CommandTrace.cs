/*
 * Implements the telnet "trace" command (shortcut "tr"), which lists and changes the switches held
 * in TraceSwitchEx.TraceSwitches. ExecCommand picks a path by argument count: zero or one argument
 * lists switches, optionally filtered by a name prefix. Two or three arguments set a level and an
 * instance filter through SetTracing, which then lists the affected switches again through
 * ShowTracing. Switch names are matched case-insensitively by prefix of their display name, and
 * the word "all" selects every switch when setting. Changes are made directly on the shared switch
 * objects.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Pegasus.Diagnostics.Telnet
{
    /// <summary>
    /// Telnet command for listing and enabling/disabling trace switches
    /// </summary>
    internal class CommandTrace : ITelnetCommand
    {
        #region ITelnetCommand Members

        public string Command => "trace";

        public string[] CommandShortCuts => new[] { "tr" };

        public void ExecCommand(TextWriter writer, string[] args)
        {
            // More than three arguments falls to the default branch, which prints a notice and the
            // detailed usage instead of changing anything.
            switch (args.Length)
            {
                case 0:
                    ShowTracing(writer, null);
                    break;

                case 1:
                    ShowTracing(writer, args[0]); // e.g. trace ui
                    break;

                case 2:
                    // With no instance argument, null is passed, and SetTracing then clears any
                    // instance filter already set on the matching switches.
                    SetTracing(writer, args[0], args[1], null); // e.g. trace ui info
                    break;

                case 3:
                    SetTracing(writer, args[0], args[1], args[2]); // e.g. trace all verbose DomainHelpers.Common.Client.OmsClient
                    break;

                default:
                    {
                        writer.WriteLine("Trace called with invalid number of arguments...");
                        ShowDetailedHelp(writer);
                    }
                    break;
            }
        }

        public string GetHelp()
        {
            return "View and set the status of the different objects that support tracing.";
        }

        public void ShowDetailedHelp(TextWriter writer)
        {
            writer.WriteLine("Command: trace");
            writer.WriteLine("Usage: trace [ name | all ] [ tracelevel ] [ instance ]");
            writer.WriteLine();
            writer.WriteLine("Description:  View and set the status of the different");
            writer.WriteLine("objects that support tracing.");
            writer.WriteLine();
            writer.WriteLine("Trace Levels: verbose, info, warn, error, or off.");
            writer.WriteLine();
            writer.WriteLine("Instance: The application/object specific instance string");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Displays the status of all the instrumented objects that support trace switches
        /// </summary>
        private void ShowTracing(TextWriter writer, string switchName)
        {
            int count = 0;
            // The filter is lowered once here and each display name is lowered in the loop, so
            // matching ignores case: "UI" and "ui" select the same switches.
            if (switchName != null)
                switchName = switchName.ToLower();

            writer.WriteLine();
            writer.WriteLine("Level     Name");
            writer.WriteLine();

            foreach (TraceSwitchEx traceSwitch in TraceSwitchEx.TraceSwitches.Values)
            {
                // filter out by switchName
                if (switchName == null || traceSwitch.DisplayName.ToLower().StartsWith(switchName)) 
                {
                    // The level name is left-aligned and padded to seven characters so the names
                    // line up in one column.
                    writer.WriteLine("{0,-7} {1}", TraceSwitchEx.GetLevelName(traceSwitch.Level), traceSwitch.DisplayName);
                    writer.WriteLine("        " + traceSwitch.Description);
                    if (traceSwitch.InstanceName != null)
                        writer.WriteLine("        Instence filter on. ({0})", traceSwitch.InstanceName);
                    else
                        writer.WriteLine("        Instence filter off.");
                    writer.WriteLine();
                    count++;
                }
            }

            if (count == 0) {
                writer.WriteLine("Not trace switches found.");
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Sets the traceLevel of the switch identified by switchName to the value 
        /// </summary>
        private void SetTracing(TextWriter writer, string switchName, string levelName, string instance)
        {
            // first get the value of the trace level
            int count = 0;
            // The level is resolved once before the loop, so every matched switch receives the
            // same value.
            TraceLevel newLevel = TraceSwitchEx.GetLevel(levelName);

            switchName = switchName.ToLower();
            writer.WriteLine();
            foreach (TraceSwitchEx traceSwitch in TraceSwitchEx.TraceSwitches.Values)
            {
                // A switch matches when its lowered display name starts with the lowered argument,
                // or always when the argument is "all"; for example, "ui" changes both "UI.Main"
                // and "UI.Grid".
                if (traceSwitch.DisplayName.ToLower().StartsWith(switchName) || switchName == "all")
                {
                    // The old level is read before assignment so the report line can show the
                    // change.
                    TraceLevel oldLevel = traceSwitch.Level;
                    traceSwitch.Level = newLevel;
                    traceSwitch.InstanceName = instance;
                    writer.WriteLine("Changed {0} from {1} to {2}, instance name {3}", traceSwitch.DisplayName, TraceSwitchEx.GetLevelName(oldLevel), TraceSwitchEx.GetLevelName(newLevel), (traceSwitch.InstanceName != null) ? traceSwitch.InstanceName : "(none)");
                    count++;
                }
            }

            // When nothing matched, the method stops here, so no listing follows the message.
            if (count == 0)
            {
                writer.WriteLine("Not trace switches found.");
                return;
            }

            // "all" becomes null because ShowTracing treats its argument as a prefix filter; left
            // as "all", it would list only switches whose names begin with "all".
            if (switchName == "all")
                switchName = null;
            ShowTracing(writer, switchName);
        }
        #endregion
    }
}
