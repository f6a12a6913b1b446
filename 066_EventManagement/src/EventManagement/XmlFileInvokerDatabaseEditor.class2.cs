using System;
using System.Collections.Generic;

namespace EventManagement
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRIRORA.EventManagement;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Updates Slot names to managed Event names.
    /// </summary>
    static class EventDomainNameUpdater
    {
        #region Private Members
        private static readonly SeverityTraceSource s_trace =
                        new SeverityTraceSource("EventDomainNameUpdater");

        /// <summary>
        /// One Slot per Event; the dictionary holds a strong reference to both until Unregister
        /// removes the entry.
        /// </summary>
        private static readonly Dictionary<Event, Slot> s_eventSlots =
                        new Dictionary<Event, Slot>();

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Monitors Event name changes, and updates the Slot name when
        /// the Event name changes.
        /// </summary>
        /// <param name="evt">Event</param>
        /// <param name="slot">Slot</param>
        public static void Register(Event evt, Slot slot)
        {
            // A repeat Register for the same Event keeps the first Slot and does not subscribe the
            // handler twice.
            if (EventDomainNameUpdater.s_eventSlots.ContainsKey(evt) == false)
            {
                EventDomainNameUpdater.s_eventSlots[evt] = slot;

                evt.NameChanged +=
                                new EventHandler(OnEventNameChanged);
            }
        }

        /// <summary>
        /// Stops monitoring name changes for this Event.
        /// </summary>
        /// <param name="evt">Event</param>
        public static void Unregister(Event evt)
        {
            PriroraAssert.Assert(evt != null);
            // The map entry is removed and the NameChanged handler is detached, so a later
            // rename no longer reaches UpdateSlotName.
            if (EventDomainNameUpdater.s_eventSlots.Remove(evt) == true)
            {
                evt.NameChanged -=
                                new EventHandler(OnEventNameChanged);
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Event names have changed - update the Slot name
        /// </summary>
        private static void OnEventNameChanged(object sender, EventArgs e)
        {
            Event evt;
            // Only Event senders carry a name to copy; any other sender trips the assertion and
            // changes nothing.
            if ((evt = sender as Event) != null)
            {
                EventDomainNameUpdater.UpdateSlotName(evt);
            }
            else
            {
                PriroraAssert.Assert(false, "sender is Event");
            }
        }

        /// <summary>
        /// Update the Slot with the new Event name.
        /// </summary>
        private static void UpdateSlotName(Event evt)
        {
            Slot slot;
            // A missing entry here means the Event was unregistered or never registered, which is
            // traced rather than thrown.
            if (EventDomainNameUpdater.s_eventSlots.TryGetValue(evt, out slot) == true)
            {
                ((Domain)slot).Name = evt.Name;
            }
            else
            {
                EventDomainNameUpdater.s_trace.TraceEvent(TraceEventType.Error, 0,
                    string.Format("Could not find a Slot associated with Event {0}", evt));
            }
        }

        #endregion Private Methods
    }
}
