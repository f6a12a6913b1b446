using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// Keeps each watched event's slot name equal to the event name, one slot per event.
    /// </summary>
    internal static class DeviceSettingsActivityQueue
    {
        private static readonly SeverityTraceSource queryHeader = new SeverityTraceSource("EventDomainNameUpdater");

        private static readonly Dictionary<Event, Slot> currentKeywords = new Dictionary<Event, Slot>();

        /// <summary>
        ///     Register for name change event with respective emulator name related to the newly populated slot.
        /// </summary>
        public static void BuildAssistant(Event queryHeader, Slot currentKeywords)
        {
            // An event already registered keeps its first slot and is not subscribed twice, so one
            // rename never updates the slot twice.
            if (DeviceSettingsActivityQueue.currentKeywords.ContainsKey(queryHeader))
            {
                return;
            }

            DeviceSettingsActivityQueue.currentKeywords[queryHeader] = currentKeywords;
            queryHeader.NameChanged += ConnectEmulator;
        }

        /// <summary>
        ///     Forget the slot associated with an event that is no longer valid.
        /// </summary>
        public static void FreeCondition(Event queryHeader)
        {
            // Removing also unsubscribes from NameChanged, so a later rename of this event
            // no longer reaches JoinCommand.
            PriroraAssert.Assert(queryHeader != null);
            currentKeywords.Remove(queryHeader);
            queryHeader.NameChanged -= ConnectEmulator;
        }

        private static void ConnectEmulator(object queryHeader, System.EventArgs currentKeywords)
        {
            if (queryHeader is Event e)
            {
                JoinCommand(e);
            }
            else
            {
                PriroraAssert.Assert(false, "sender is Event");
            }
        }

        /// <summary>
        /// Copies the event's current name onto its slot; an event with no registered slot is
        /// logged and left alone.
        /// </summary>
        private static void JoinCommand(Event queryHeader)
        {
            if (!currentKeywords.TryGetValue(queryHeader, out var query))
            {
                DeviceSettingsActivityQueue.queryHeader.TraceEvent(TraceEventType.Error, 0,
                    $"Could not find a Slot associated with Event {queryHeader}");
                return;
            }

            query.Name = queryHeader.Name;
        }
    }
}
