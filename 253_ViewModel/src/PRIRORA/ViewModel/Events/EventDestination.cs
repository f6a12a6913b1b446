/*
 * Destination module of an event that refreshes its type and settings from incoming destination
 * values and traces under its own source name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace PRIRORA.ViewModel.Events
{
    public class EventDestination : EventModule<EventDestinationType>
    {
        public static readonly IEnumerable<EventDestinationType> EventDestinationTypeValues =
            Enum.GetValues(typeof(EventDestinationType)).Cast<EventDestinationType>();

        public EventDestination(int uniqueId)
        : base(uniqueId)
        {}

        /// <summary>
        /// Null values and values with another id are ignored, after the trace line has run.
        /// Settings are rebuilt when absent or incompatible, and the old object is disposed first;
        /// otherwise the existing settings object is updated in place.
        /// </summary>
        public void UpdateFromEventArgs(EventDestinationValueEventArgs eventArgs)
        {
            TraceEvent(TraceEventType.Information, 0, $"Updating from EventArgs");

            if (eventArgs == null || eventArgs.UniqueId != UniqueId)
            {
                return;
            }

            Type = eventArgs.Type;

            // If settings don't match, re-instantiate.
            if (Settings == null || !Settings.IsCompatibleWithEventArgs(eventArgs.Settings))
            {
                Settings?.Dispose();
                Settings = EventDestinationSettings.BuildFromEventArgs(eventArgs.Settings);
            }
            else
            {
                Settings.UpdateFromEventArgs(eventArgs.Settings);
            }
        }

        /// <summary>
        /// Uses this class's own trace source instead of the base one, with the prefix from
        /// BuildTraceString.
        /// </summary>
        protected override void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            if (s_trace.Switch.ShouldTrace(eventType))
            {
                s_trace.TraceEvent(eventType, id, BuildTraceString(format), args);
            }
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("EventManagerVM.EventDestination", SourceLevels.Warning);
    }
}
