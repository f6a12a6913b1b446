/*
 * EventSourceDisplayViewModel shows one EventSource at a time, chosen by incoming
 * EventSourceValueEventArgs and taken from a dictionary of sources keyed by unique id that the
 * caller passes in. The private EventSource setter moves the child registration and the settings
 * subscriptions from the old source to the new one, recomputes SourceIsEventTally and
 * EventIgnoresSourceStatus from the settings, and then raises both custom events and a property
 * change. When the current source swaps its settings object, HandleSettingsChanged subscribes to
 * the new object and refreshes the same state. Configure and Test are forwarded through
 * EventAssignerControl, while the two Set methods pass the new flag to the settings object, which
 * sends the changed settings.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;

// ReSharper disable once CheckNamespace
namespace PRIRORA.ViewModel.Events
{
	public class EventSourceDisplayViewModel : AssignerControlViewModel
	{
		private EventSource m_eventSource;
		/// <summary>
		/// The constructor keeps the caller's dictionary, so every addition and removal made here
		/// is seen by the caller as well.
		/// </summary>
		private readonly Dictionary<int, EventSource> m_sourcesByUniqueId;

		public EventSourceDisplayViewModel(Dictionary<int, EventSource> sourcesByUniqueId)
		{
			m_sourcesByUniqueId = sourcesByUniqueId;
		}

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventManagerVM.EventSourceDisplayViewModel", System.Diagnostics.SourceLevels.Warning);

		/// <summary>
		/// Triggered when the current EventSource changes
		/// </summary>
		public event EventHandler EventSourceChanged;

		private void OnEventSourceChanged()
		{
			EventSourceChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Triggered when the EventSource's settings object changes
		/// </summary>
		public event EventHandler EventSourceSettingsChanged;

		private void OnEventSourceSettingsChanged()
		{
			EventSourceSettingsChanged?.Invoke(this, EventArgs.Empty);
		}

		public EventSource EventSource
		{
			get {
				return m_eventSource;
			}
			private set {
				// Compares references; assigning the current source again does nothing and raises
				// no events.
				if (value != m_eventSource) {
					if (m_eventSource != null) {
						m_eventSource.SettingsChanged -= HandleSettingsChanged;
						// Handlers are removed from the settings object the old source holds at
						// this moment.
						if (m_eventSource.Settings is EventSourceSettings i) {
							i.SourceStatusIsIgnoredChanged -= HandleSourceStatusIsIgnoredChanged;
							i.SourceIsEventTallyChanged -= HandleSourceIsEventTallyChanged;
						}
						// The old source is unregistered as a child before the field changes, and
						// the new one is registered afterwards.
						RemoveChild(m_eventSource);
					}
					m_eventSource = value;
					if (m_eventSource != null) {
						AddChildren(m_eventSource);
						m_eventSource.SettingsChanged += HandleSettingsChanged;
						if (m_eventSource.Settings is EventSourceSettings e) {
							e.SourceStatusIsIgnoredChanged += HandleSourceStatusIsIgnoredChanged;
							e.SourceIsEventTallyChanged += HandleSourceIsEventTallyChanged;
						}
					}
					// Both flags are recomputed even when the new value is null, which resets them
					// to false.
					UpdateEventIgnoresSourceStatus();
					UpdateSourceIsEventTally();
					OnEventSourceChanged();
					OnEventSourceSettingsChanged();
					OnPropertyChanged("EventSource");
				}
			}
		}

		private void HandleSourceIsEventTallyChanged(object sender, EventArgs e)
		{
			UpdateSourceIsEventTally();
		}

		private void UpdateSourceIsEventTally()
		{
			// False when there is no source, when its settings are not EventSourceSettings, or
			// when the flag is off.
			SourceIsEventTally = EventSource?.Settings is EventSourceSettings i && i.SourceIsEventTally;
		}

		private void HandleSourceStatusIsIgnoredChanged(object sender, EventArgs e)
		{
			UpdateEventIgnoresSourceStatus();
		}

		private void UpdateEventIgnoresSourceStatus()
		{
			EventIgnoresSourceStatus = EventSource?.Settings is EventSourceSettings i && i.SourceStatusIsIgnored;
		}

		private bool m_isEventTallyAvailable;

		/// <summary>
		/// Determines if this event source can generate event tallies
		/// </summary>
		public bool IsEventTallyAvailable
		{
			get {
				return m_isEventTallyAvailable;
			}
			set {
				// Always notifies, even when the value is unchanged; the other flag setters below
				// do the same.
				m_isEventTallyAvailable = value;
				OnPropertyChanged("IsEventTallyAvailable");
			}
		}

		private bool m_sourceIsEventTally;

		/// <summary>
		/// Determines if GPO triggers generate event tallies
		/// </summary>
		public bool SourceIsEventTally
		{
			get {
				return m_sourceIsEventTally;
			}
			set {
				m_sourceIsEventTally = value;
				OnPropertyChanged("SourceIsEventTally");
			}
		}

		private bool m_eventIgnoresSourceStatus;

		/// <summary>
		/// Determines if the state trigger should be ignored, so the event can be triggered externally to the source
		/// </summary>
		public bool EventIgnoresSourceStatus
		{
			get {
				return m_eventIgnoresSourceStatus;
			}
			set {
				m_eventIgnoresSourceStatus = value;
				OnPropertyChanged("EventIgnoresSourceStatus");
			}
		}

		private bool m_eventHasTallySource;

		/// <summary>
		/// Determines if this event has any event sources that can trigger it
		/// </summary>
		public bool EventHasTallySource
		{
			get {
				return m_eventHasTallySource;
			}
			set {
				m_eventHasTallySource = value;
				OnPropertyChanged("EventHasTallySource");
			}
		}

		/// <summary>
		/// Int32.MinValue means the event has no tally source. Example: with MinValue, tally is
		/// available whenever the current source can be a tally and EventHasTallySource is false;
		/// with 12, tally is available only if the current source's id is 12 and it can be a tally,
		/// and EventHasTallySource is true.
		/// </summary>
		public void SetIsEventTallyAvailable(int eventTallySourceId)
		{
			IsEventTallyAvailable = EventSource != null && EventSource.EventSourceCanBeTally && (eventTallySourceId == Int32.MinValue || EventSource.UniqueId == eventTallySourceId);
			EventHasTallySource = eventTallySourceId != Int32.MinValue;
		}

		/// <summary>
		/// Runs after the current source replaces its settings object, so handlers are attached to
		/// the new object before both flags are recomputed from it.
		/// </summary>
		private void HandleSettingsChanged(object sender, EventArgs args)
		{
			if (m_eventSource.Settings is EventSourceSettings e) {
				e.SourceStatusIsIgnoredChanged += HandleSourceStatusIsIgnoredChanged;
				e.SourceIsEventTallyChanged += HandleSourceIsEventTallyChanged;
			}
			UpdateEventIgnoresSourceStatus();
			UpdateSourceIsEventTally();
			OnEventSourceSettingsChanged();
		}

		/// <summary>
		/// Configures an EventSource
		/// </summary>
		public void Configure(ConfigureEventSourceValueEventArgs e)
		{
			// Dropped silently when there is no EventAssignerControl; Test behaves the same way.
			EventAssignerControl?.Send(e);
		}

		/// <summary>
		/// Performs a test on an EventSource
		/// </summary>
		public void Test(TestEventSourceValueEventArgs e)
		{
			EventAssignerControl?.Send(e);
		}

		public void SetEventIgnoresSourceState(bool eventIgnoresSourceState)
		{
			// No-op without a source or when its settings are not EventSourceSettings; the
			// EventIgnoresSourceStatus property itself is not changed here.
			if (EventSource == null) {
				return;
			}
			(EventSource.Settings as EventSourceSettings)?.SendNewSettingsAfterSourceStatusIsIgnoredChanged(eventIgnoresSourceState);
		}

		public void SetEventSourceDisabled(bool eventSourceDisabled)
		{
			if (EventSource == null) {
				return;
			}
			(EventSource.Settings as EventSourceSettings)?.SendNewSettingsAfterDisabledChanged(eventSourceDisabled);
		}

		protected override void HandleDisplay(ValueEventArgs e)
		{
			if (e is EventSourceValueEventArgs i) {
				// The verbose messages are built only when the switch lets Verbose through.
				if (s_trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose)) {
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "EventManager received event source:");
					EventSourceSettingsValueEventArgs o = i.Settings;
					if (o != null) {
						s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Event {0} Source {1}: {2}", o.EventRoutingId, o.ModuleRoutingId, "sourceSettingsArgs");
					}
				}
				// Switching to a different unique id disposes the current source first and drops it
				// from the shared cache. The next source is then taken from the shared cache, or
				// created and cached.
				int n = i.UniqueId;
				// Example: showing source 3 and receiving id 5 removes 3 from the dictionary and
				// disposes it, then takes 5 from the dictionary or creates it with the _ESDVM
				// suffix and caches it; receiving id 3 again only updates the current source in
				// place.
				if (EventSource == null || EventSource.UniqueId != n) {
					if (EventSource != null) {
						m_sourcesByUniqueId.Remove(EventSource.UniqueId);
					}
					EventSource?.Dispose();
					if (m_sourcesByUniqueId.TryGetValue(n, out var s) == false) {
						s = new EventSource(n, i.EventSourceCanBeTally, "_ESDVM");
						m_sourcesByUniqueId[n] = s;
					}
					// Updating before the assignment lets the setter subscribe to, and read its
					// flags from, the settings built from these arguments.
					s.UpdateFromEventArgs(i);
					EventSource = s;
				} else {
					EventSource.UpdateFromEventArgs(i);
				}
			} else {
				// Any other value clears the display by disposing the current source and setting
				// it to null, which also resets both flags through the setter.
				EventSource?.Dispose();
				EventSource = null;
			}
		}

		/// <summary>
		/// Disposes and clears the current source the same way; the dictionary is not changed.
		/// </summary>
		public void PurgeSource()
		{
			EventSource?.Dispose();
			EventSource = null;
		}
	}
}
