/*
 * Builds a concrete destination-settings object from incoming event args by resolving a class name
 * to a type in this assembly and namespace, creating it with its parameterless constructor and
 * then filling it from the same args. Trace output from subclasses goes through one shared
 * warning-level source.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// Base object used where the event might have its modules assigned to a different DSP.
    /// </summary>
    public abstract class EventDestinationSettings : EventModuleSettings
    {
        protected EventDestinationSettings ()
            : base ()
        {
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource ("EventManagerVM.EventDestinationSettings", SourceLevels.Warning);

        public static EventDestinationSettings BuildFromEventArgs (EventDestinationSettingsValueEventArgs eventArgs)
        {
            Assembly thisAssembly = typeof (EventDestinationSettings).Assembly;
            string thisPackage = typeof (EventDestinationSettings).Namespace;

            EventDestinationSettings newModuleSettings = null;

            if (null != eventArgs) {
                try {
                    // The full type name is this namespace, a dot and SettingsClassName; an
                    // unknown name makes GetType return null, CreateInstance then throws and the
                    // catch below handles it, while a type not deriving from this class yields
                    // null through the cast.
                    newModuleSettings = Activator.CreateInstance (thisAssembly.GetType (thisPackage + "." + eventArgs.SettingsClassName))
                        as EventDestinationSettings;
                } catch (Exception ex) {
                    s_trace.TraceEvent (TraceEventType.Warning, 0, "Could not build settings class {0}: {1}",
                        eventArgs.SettingsClassName, ex);
                    newModuleSettings = null;
                }
            }

            // Only a successfully built object is populated.
            if (null != newModuleSettings) {
                newModuleSettings.UpdateFromEventArgs (eventArgs);
            }

            // Null when eventArgs is null or construction failed.
            return newModuleSettings;
        }

        protected override void TraceEvent (TraceEventType eventType, int id, string format, params object[] args)
        {
            // Checking the switch first skips building the trace string for filtered-out levels.
            if (s_trace.Switch.ShouldTrace (eventType)) {
                s_trace.TraceEvent (eventType, id, BuildTraceString (format), args);
            }
        }
    }
}
