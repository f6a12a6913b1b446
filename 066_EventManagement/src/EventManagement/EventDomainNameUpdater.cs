using System;
using System.Collections.Generic;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	/// <summary>
	/// Keeps each tracked Slot's Name equal to its Event's Name. The map is static, so entries
	/// persist until RemoveEvent is called.
	/// </summary>
	internal static class EventDomainNameUpdater
	{
		private static readonly SeverityTraceSource SeveritySource =
			new SeverityTraceSource("EventDomainNameUpdater");

		// Keep a collection of Events and their associated Domains
		private static readonly Dictionary<Event, Slot> EventToDomain = new Dictionary<Event, Slot>();

		/// <summary>
		/// A second call for the same event is ignored, so the first Slot stays linked and the
		/// handler is attached only once.
		/// </summary>
		public static void AddSlotToEvent(Event ev, Slot domain)
		{
			// Check not already added
			if (EventToDomain.ContainsKey(ev))
				return;
			
			// Add to collection and connect to get notified when the name changes
			EventToDomain[ev] = domain;
			ev.NameChanged += OnEventNameChanged;
		}

		public static void RemoveEvent(Event ev)
		{
			PriroraAssert.Assert (null != ev);

			// The map entry is removed and the NameChanged handler is detached.
			if (EventToDomain.Remove (ev))
				ev.NameChanged -= OnEventNameChanged;
		}

		// Our handler that is run when any event is changed.
		private static void OnEventNameChanged(object eventObject, EventArgs args)
		{
			Event eventChanged = eventObject as Event;
			if (null != eventChanged)
			{
				// Update the matching domain name for the specified event 
				UpdateDomainNameToMatch(eventChanged);
			}
			else
			{
				PriroraAssert.Assert(false, "sender is Event");
			}
		}

		/// <summary>
		/// When no Slot is mapped, only an error is logged and no name is changed.
		/// </summary>
		private static void UpdateDomainNameToMatch(Event ev)
		{
			Slot domain;
			if (!EventToDomain.TryGetValue(ev, out domain))
			{
				// Log the error
				SeveritySource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					string.Format("Could not find a Slot associated with Event {0}", ev));
				// This can be logged when a source is moved from one user domain to the next,
				// before the source is associated with its domain. If the event has no name,
				// the domain has no name either, so there is no problem if the connection is not there.
			}
			else
			{
				// Do the update
				domain.Name = ev.Name;
			}
		}
	}
}
