using System;
using System.Diagnostics;
using System.Collections;

namespace Pegasus.Diagnostics
{
    /// <summary>
    /// Trace switch that associates an instance name with 
    /// specific log messages
    /// </summary>
    [Obsolete("Use Log4Net API in place of TraceSwitches", false)]
    public class TraceSwitchEx : TraceSwitch
    {
        //========================================================================
        // PRIVATE PROPERTIES
        //========================================================================
        private static SortedList s_traceSwitchList = SortedList.Synchronized(new SortedList());
        /// <summary>
        /// Level given to every switch created by AllocateTraceSwitch; it is changed only by
        /// SetDefaultTraceLevel, which also pushes it onto all switches already registered.
        /// </summary>
        private static TraceLevel s_defaultLevel = TraceLevel.Off;
        /// <summary>
        /// Null means the switch is not tied to one instance and so matches any instance passed to
        /// TraceInstance.
        /// </summary>
        private string m_instanceName;

        //========================================================================
        // CONSTRUCTORS
        //========================================================================
        private TraceSwitchEx(string SwitchName, string Description)
            : base(SwitchName, Description)
        {
        }

        //========================================================================
        // PUBLIC PROPERTIES
        //========================================================================
        /// <summary>
        /// Gets or sets the instance name that applies to this trace switch.
        /// </summary>
        /// <value>Instance name.</value>
        public string InstanceName
        {
            get
            {
                return m_instanceName;
            }
            set
            {
                m_instanceName = value;
            }
        }

        /// <summary>
        /// Returns a collection of current TraceSwitchEx instances.
        /// </summary>
        public static SortedList TraceSwitches
        {
            get
            {
                // Returns a shallow copy, so callers can enumerate it without holding the lock
                // while other threads add or remove switches; the switch objects themselves are
                // still shared.
                return (SortedList)s_traceSwitchList.Clone();
            }
        }

        //========================================================================
        // PUBLIC METHODS
        //========================================================================
        /// <summary>
        /// Checks whether trace switch is enabled for the specifed instance.
        /// </summary>
        /// <param name="traceLevel">Trace level.</param>
        /// <param name="instance">Trace Instance.</param>
        /// <returns>true or false</returns>
        public bool TraceInstance(TraceLevel traceLevel, string instance)
        {
            // The usual "at or above" test: a switch set to Verbose passes Info and Error messages too.
            if (traceLevel <= Level)
            {
                if (m_instanceName == null || m_instanceName == instance)
                {
                    return true;
                }
            }
            return false;
        }

        //========================================================================
        // PUBLIC STATIC METHODS
        //========================================================================
        /// <summary>
        /// Loads and/or allocates a TraceSwith instance.
        /// </summary>
        /// <param name="switchName">Name of the switch.</param>
        /// <param name="description">Short description.</param>
        /// <returns>Returns an instance of TraceSwitchEx.</returns>
        public static TraceSwitchEx AllocateTraceSwitch(string switchName, string description)
        {
            // The lookup and the add share the lock, so two threads allocating the same new name
            // at once get the same switch.
            lock (s_traceSwitchList.SyncRoot)
            {
                // see if this switch has already been defined
                TraceSwitchEx ts = (TraceSwitchEx)s_traceSwitchList[switchName];
                if (ts == null)
                {
                    ts = new TraceSwitchEx(switchName, description);
                    ts.Level = s_defaultLevel;
                    // Names are compared by the SortedList's default comparer, so the lookup is
                    // case-sensitive.
                    s_traceSwitchList.Add(switchName, ts);
                }
                return ts;
            }
        }

        /// <summary>
        /// Removes a TraceSwitchEx from the global list of switches.
        /// </summary>
        /// <param name="switchName">Name of the TraceSwitchEx to remove.</param>
        public static void RemoveTraceSwitch(string switchName)
        {
            // Removing a name that is not registered does nothing; callers that still hold the
            // switch can keep using it.
            s_traceSwitchList.Remove(switchName);
        }

        /// <summary>
        /// Returns the TraceSwitchEx with the specified name.
        /// </summary>
        /// <param name="switchName">Name of the trace switch.</param>
        /// <returns>Returns the TraceSwitchEx with the specified name.</returns>
        public static TraceSwitchEx GetTraceSwitch(string switchName)
        {
            // Returns null when no switch has this name.
            return (TraceSwitchEx)s_traceSwitchList[switchName];
        }

        /// <summary>
        /// Sets the trace level for the TraceSwitchEx with the specified name.
        /// </summary>
        /// <param name="switchName">Name of the TraceSwitchEx.</param>
        /// <param name="level">New TraceLevel.</param>
        public static void SetTraceSwitch(string switchName, TraceLevel level)
        {
            TraceSwitchEx ts = (TraceSwitchEx)s_traceSwitchList[switchName];
            if (ts != null)
            {
                ts.Level = level;
            }
            else
            {
                // An unknown name throws instead of creating the switch, so the switch must be
                // allocated first.
                throw new ArgumentException("There is no Trace Switch with the specified name", switchName);
            }
        }

        /// <summary>
        /// Sets the trace level on ALL TraceSwitchEx in this domain.
        /// </summary>
        /// <param name="level">New TraceLevel.</param>
        public static void SetAllTraceSwitches(TraceLevel level)
        {
            // Enumerating a synchronized SortedList is not thread-safe by itself; the lock on
            // SyncRoot stops Add or Remove from invalidating the enumerator mid-loop.
            lock (s_traceSwitchList.SyncRoot)
            {
                foreach (TraceSwitchEx ts in s_traceSwitchList.Values)
                {
                    ts.Level = level;
                }
            }
        }

        /// <summary>
        /// Sets the default trace level to apply to all new TraceSwitch instances.
        /// </summary>
        /// <param name="level">Trace level.</param>
        public static void SetDefaultTraceLevel(TraceLevel level)
        {
            s_defaultLevel = level;
            // Overwrites every existing switch, including ones set on purpose to a different
            // level.
            SetAllTraceSwitches(level);
        }

        /// <summary>
        /// Sets the trace level on all TraceSwitchEx that have a name that 
        /// begins with the specified value.
        /// </summary>
        /// <param name="switchHierarchy">Hierarchy of switch names.</param>
        /// <param name="level">New trace level.</param>
        /// <returns>Returns the number of switches that were updated.</returns>
        public static int SetTraceSwitchHierarchy(string switchHierarchy, TraceLevel level)
        {
            int updatedSwitches = 0;

            // Same lock as SetAllTraceSwitches, for the same enumeration reason.
            lock (s_traceSwitchList.SyncRoot)
            {
                foreach (DictionaryEntry entry in s_traceSwitchList)
                {
                    string key = (string)entry.Key;
                    // Plain prefix match with no separator check, so "App.Net" also matches
                    // "App.Network"; an empty prefix matches every switch.
                    if (key.StartsWith(switchHierarchy))
                    {
                        TraceSwitchEx ts = (TraceSwitchEx)entry.Value;
                        ts.Level = level;
                        updatedSwitches++;
                    }
                }
            }
            return updatedSwitches;
        }

        //========================================================================
        // UTILITY METHODS
        //========================================================================
        /// <summary>
        /// Get's the string name for the trace level.
        /// </summary>
        /// <param name="level">Trace level.</param>
        /// <returns>Returns the name of the trace level.</returns>
        public static string GetLevelName(TraceLevel level)
        {
            switch (level)
            {
                case TraceLevel.Off:
                    return "Off";
                case TraceLevel.Verbose:
                    return "Verbose";
                case TraceLevel.Info:
                    return "Info";
                case TraceLevel.Warning:
                    // Returns "Warn" rather than the enum name "Warning", so that GetLevel can
                    // parse the result back.
                    return "Warn";
                case TraceLevel.Error:
                    return "Error";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Converts a case insensitive trace level name into a TraceLevel.
        /// </summary>
        /// <param name="levelName">Name of the trace level.</param>
        /// <returns>Returns a TraceLevel.</returns>
        public static TraceLevel GetLevel(string levelName)
        {
            TraceLevel result = TraceLevel.Off;
            // Throws on a null name, and an unrecognised name throws ArgumentException, so the Off
            // initial value is never returned for bad input.
            switch (levelName.ToLower())
            {
                case "off":
                    result = TraceLevel.Off;
                    break;
                case "verbose":
                    result = TraceLevel.Verbose;
                    break;
                case "info":
                    result = TraceLevel.Info;
                    break;
                // Only "warn" is accepted, not "warning", matching the name GetLevelName produces.
                case "warn":
                    result = TraceLevel.Warning;
                    break;
                case "error":
                    result = TraceLevel.Error;
                    break;
                default:
                    throw new ArgumentException("Unknown trace level", levelName);
            }
            return result;
        }
    }
}
