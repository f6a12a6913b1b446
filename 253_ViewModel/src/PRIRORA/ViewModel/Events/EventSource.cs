/*
 * EventSource is an EventModule view model for one event source, holding whether it can be a tally
 * source and a LED state control that is created on demand. BuildStateControl loads the module,
 * then under a lock builds the LED control once in a PerEvent scope keyed by the settings' event
 * and module routing ids, and assigns it to the matching network function on the audio server.
 * Dispose destroys that control under the same lock and clears the built flag. UpdateFromEventArgs
 * applies incoming values only when their unique id matches, and replaces the settings object when
 * it is absent or incompatible, otherwise updating it in place.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;

// ReSharper disable once CheckNamespace
namespace PRIRORA.ViewModel.Events
{
	// ReSharper disable once InconsistentNaming
	public class EventSource : EventModule<EventSourceType>
	{
		/// <summary>
		/// One trace source shared by every instance; at Warning level the Verbose and Information
		/// calls in this class are dropped by the ShouldTrace check in TraceEvent.
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventManagerVM.EventSource", SourceLevels.Warning);

		private bool m_eventSourceCanBeTally;
		private readonly string m_assignerControlSuffix;
		/// <summary>
		/// Set once the LED control is built and assigned, cleared again in Dispose; read and
		/// written only under m_stateControlLock.
		/// </summary>
		private bool m_stateControlBuilt;
		private readonly LedAssignerControlViewModel m_eventSourceState;
		private readonly object m_stateControlLock = new Object();

		public EventSource(int uniqueId, bool eventSourceCanBeTally, string assignerControlSuffix = null)
			: base(uniqueId)
		{
			m_eventSourceCanBeTally = eventSourceCanBeTally;
			// Following the base TypeChanged event keeps EventSourceIsValidType notifications in
			// step with Type.
			TypeChanged += OnTypeChanged;
			// A null suffix becomes empty, so the built control is then named just
			// EventSourceState.
			m_assignerControlSuffix = assignerControlSuffix ?? String.Empty;
			m_eventSourceState = new LedAssignerControlViewModel();
		}

		/// <summary>
		/// Computed once when the type is initialized and shared by all instances.
		/// </summary>
		public static readonly IEnumerable<EventSourceType> EventSourceTypeValues = Enum.GetValues(typeof(EventSourceType)).Cast<EventSourceType>();

		public bool EventSourceCanBeTally
		{
			get {
				return m_eventSourceCanBeTally;
			}
			set {
				// Notifies only when the value actually changes.
				if (!value.Equals(m_eventSourceCanBeTally)) {
					m_eventSourceCanBeTally = value;
					OnPropertyChanged("EventSourceCanBeTally");
				}
			}
		}

		public LedAssignerControlViewModel EventSourceState
		{
			get {
				return m_eventSourceState;
			}
		}

		public bool EventSourceIsValidType
		{
			get {
				return Type != EventSourceType.None;
			}
		}

		private void OnTypeChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("EventSourceIsValidType");
		}

		internal void BuildStateControl()
		{
			// Load runs outside the lock on every call, before the built check; if Settings is
			// still null afterwards nothing is built and the flag stays false, so a later call can
			// try again.
			Load();
			lock (m_stateControlLock) {
				if (m_stateControlBuilt == false && Settings != null) {
					TraceEvent(TraceEventType.Verbose, 0, "Building State Control ({0})", m_assignerControlSuffix);
					// The scope gives the controls built inside it PerEvent regularity, the event
					// routing id as regular and the module routing id as index, and is disposed
					// when the using block ends.
					using (AssignerScope variable = new AssignerScope {
						Regularity = AssignerRegularity.PerEvent,
						Regular = Settings.EventRoutingId,
						Index = Settings.ModuleRoutingId
					})
					{
						variable.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
						{
							{ EventSourceState, @"EventSourceState" + m_assignerControlSuffix }
						});
					}
					TraceEvent(TraceEventType.Verbose, 0, "Assigning State Control ({0})", m_assignerControlSuffix);
					// Uses the same routing ids as the build scope, so the LED control is tied to
					// the EventSourceState function for this event and module pair on the audio
					// server.
					AssignerLib.Assigner.TheAssigner.AssignById(EventSourceState.ControlId, new NetworkFunctionId("EventSourceState", AssignerRegularity.PerEvent, Settings.EventRoutingId, Settings.ModuleRoutingId, AssignerFunctionLocation.AudioServer));
					m_stateControlBuilt = true;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The finally block makes base.Dispose run even if destroying the state control
			// throws.
			try {
				TraceEvent(TraceEventType.Verbose, 0, "Disposing: {0}", disposing);
				// The control is destroyed only on an explicit dispose; with disposing false only
				// the base class runs.
				if (disposing) {
					lock (m_stateControlLock) {
						if (m_stateControlBuilt) {
							TraceEvent(TraceEventType.Verbose, 0, "Destroying State Control ({0})", m_assignerControlSuffix);
							EventSourceState.DestroyAssignerControl();
							m_stateControlBuilt = false;
						}
					}
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		public void UpdateFromEventArgs(EventSourceValueEventArgs eventArgs)
		{
			TraceEvent(TraceEventType.Information, 0, "Updating from EventArgs");
			// Null arguments, or arguments for another source (for example UniqueId 4 sent to
			// source 3), change nothing.
			if (eventArgs == null || eventArgs.UniqueId != UniqueId) {
				return;
			}
			Type = eventArgs.Type;
			EventSourceCanBeTally = eventArgs.EventSourceCanBeTally;
			// Incompatible settings are disposed and rebuilt, while compatible ones keep their
			// instance and are updated in place.
			if (Settings == null || Settings.IsCompatibleWithEventArgs(eventArgs.Settings) == false) {
				if (Settings != null) {
					Settings.Dispose();
				}
				Settings = EventSourceSettings.BuildFromEventArgs(eventArgs.Settings);
			} else {
				Settings.UpdateFromEventArgs(eventArgs.Settings);
			}
		}

		protected override void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
		{
			// Checking the switch first avoids building the trace string when the level is
			// filtered out.
			if (s_trace.Switch.ShouldTrace(eventType)) {
				s_trace.TraceEvent(eventType, id, BuildTraceString(format), args);
			}
		}
	}
}
