/*
 * Maps an assigner path (regularity and regular, optionally with a control index) to the event and
 * module unique ids stored in the most recently received path list, and resolves that pair through
 * the attached EventListDisplayViewModel into an Event, EventSource or EventDestination. The path
 * list arrives through HandleDisplay, which stores it in ModulePathListParams and raises a change
 * notification. EventList must be set before lookups can succeed, and every resolver returns null
 * while it is unset. The two Link methods build a change list that first unlinks whatever pair
 * occupies the path and then links the new pair, and send it through EventAssignerControl.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIFramework.Assigner;

// ReSharper disable once CheckNamespace
namespace PRIRORA.ViewModel.Events
{
	public class EventModulePathListDisplayViewModel : AssignerControlViewModel
	{
		/// <summary>
		/// Null until the first path list is displayed; while null every path lookup yields event
		/// and module ids of 0.
		/// </summary>
		private EventModulePathListValueEventArgs m_modulePathListParams;
		private EventListDisplayViewModel m_eventList;

		public EventModulePathListDisplayViewModel()
		{
		}

		/// <summary>
		/// The list of event/module path pairs
		/// </summary>
		public EventModulePathListValueEventArgs ModulePathListParams
		{
			get
			{
				return m_modulePathListParams;
			}
			set {
				// Equals skips the notification when the same instance, or a value equal to the
				// current one, is assigned again.
				if (Equals(value, m_modulePathListParams)) return;
				m_modulePathListParams = value;
				OnPropertyChanged("ModulePathListParams");
			}
		}

		public EventListDisplayViewModel EventList {
			// The getter is private, so outside code can only attach a list, never read it back.
			private get
			{
				return m_eventList;
			}
			set
			{
				// The handler is moved from the old list to the new one, so a replaced list no
				// longer calls back into this view model; assigning null just detaches it.
				if (m_eventList != null) {
					m_eventList.PropertyChanged -= OnEventListPropertyChanged;
				}
				m_eventList = value;
				if (m_eventList != null) {
					m_eventList.PropertyChanged += OnEventListPropertyChanged;
				}
			}
		}

		private void OnEventListPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Ignores PathControlIndex, so if several entries share the same regularity and regular,
		/// the first one in list order wins; no list or no match gives 0 for both ids, which the
		/// Link methods treat as nothing linked.
		/// </summary>
		private void FindModulePath(AssignerRegularity regularity, int regular, out int eventUniqueId, out int moduleUniqueId)
		{
			var i = ModulePathListParams?.ModulePathList.FirstOrDefault(p => p.PathRegularity == regularity && p.PathRegular == regular);
			if (i != null) {
				eventUniqueId = i.EventUniqueId;
				moduleUniqueId = i.ModuleUniqueId;
			} else {
				eventUniqueId = 0;
				moduleUniqueId = 0;
			}
		}

		public Event EventForPath(AssignerRegularity regularity, int regular)
		{
			if (EventList == null) {
				return null;
			}
			// Only the event id is used here; with no matching path, id 0 is passed to
			// EventWithUniqueId.
			FindModulePath(regularity, regular, out var e, out var i);
			return EventList.EventWithUniqueId(e);
		}

		public EventSource EventSourceForPath(AssignerRegularity regularity, int regular)
		{
			if (EventList == null) {
				return null;
			}
			FindModulePath(regularity, regular, out var e, out var i);
			// Sources and destinations are looked up by the event and module ids together.
			return EventList.EventSourceWithUniqueIds(e, i);
		}

		public EventDestination EventDestinationForPath(AssignerRegularity regularity, int regular)
		{
			if (EventList == null) {
				return null;
			}
			FindModulePath(regularity, regular, out var e, out var i);
			return EventList.EventDestinationWithUniqueIds(e, i);
		}

		public Event EventForPathWithIndex(AssignerRegularity regularity, int regular, int pathIndex)
		{
			if (EventList == null) {
				return null;
			}
			FindModulePathWithIndex(regularity, regular, pathIndex, out var e, out var i);
			return EventList.EventWithUniqueId(e);
		}

		public EventSource EventSourceForPathWithIndex(AssignerRegularity regularity, int regular, int pathIndex)
		{
			if (EventList == null) {
				return null;
			}
			FindModulePathWithIndex(regularity, regular, pathIndex, out var e, out var i);
			return EventList.EventSourceWithUniqueIds(e, i);
		}

		public EventDestination EventDestinationForPathWithIndex(AssignerRegularity regularity, int regular, int pathIndex)
		{
			if (EventList == null) {
				return null;
			}
			FindModulePathWithIndex(regularity, regular, pathIndex, out var e, out var i);
			return EventList.EventDestinationWithUniqueIds(e, i);
		}

		/// <summary>
		/// Same lookup as FindModulePath, except the entry's control index must also equal
		/// pathControlIndex.
		/// </summary>
		private void FindModulePathWithIndex(AssignerRegularity regularity, int regular, int pathControlIndex, out int eventUniqueId, out int moduleUniqueId)
		{
			var i = ModulePathListParams?.ModulePathList.FirstOrDefault(p => p.PathRegularity == regularity && p.PathRegular == regular && p.PathControlIndex == pathControlIndex);
			if (i != null) {
				eventUniqueId = i.EventUniqueId;
				moduleUniqueId = i.ModuleUniqueId;
			} else {
				eventUniqueId = 0;
				moduleUniqueId = 0;
			}
		}

		/// <summary>
		/// Does nothing while EventAssignerControl is null. Example: if path (PerEvent, 3) holds
		/// event 5 and module 7, linking event 9 and module 2 sends two entries, (5, 7, NotSet, 0)
		/// to clear the old link and then (9, 2, PerEvent, 3). Passing 0 for either id sends only
		/// the unlink entry, and on an empty path it sends an empty list.
		/// </summary>
		public void LinkEventToPath(int eventUniqueId, int moduleUniqueId, AssignerRegularity pathRegularity, int pathRegular)
		{
			if (EventAssignerControl != null) {
				var i = new List<EventModulePathValueEventArgs>();
				FindModulePath(pathRegularity, pathRegular, out var o, out var v);
				// An existing link counts only when both its ids are nonzero.
				if (o != 0 && v != 0) {
					i.Add(new EventModulePathValueEventArgs(o, v, AssignerRegularity.NotSet, 0));
				}
				if (eventUniqueId != 0 && moduleUniqueId != 0) {
					i.Add(new EventModulePathValueEventArgs(eventUniqueId, moduleUniqueId, pathRegularity, pathRegular));
				}
				EventAssignerControl.Send(new EventModulePathListValueEventArgs(i));
			}
		}

		public void LinkEventToPathWithIndex(int eventUniqueId, int moduleUniqueId, AssignerRegularity pathRegularity, int pathRegular, int pathControlIndex)
		{
			if (EventAssignerControl != null) {
				var i = new List<EventModulePathValueEventArgs>();
				FindModulePathWithIndex(pathRegularity, pathRegular, pathControlIndex, out var o, out var v);
				if (o != 0 && v != 0) {
					// The unlink entry keeps the control index but resets regularity to NotSet and
					// regular to 0.
					i.Add(new EventModulePathValueEventArgs(o, v, AssignerRegularity.NotSet, 0, pathControlIndex));
				}
				if (eventUniqueId != 0 && moduleUniqueId != 0) {
					i.Add(new EventModulePathValueEventArgs(eventUniqueId, moduleUniqueId, pathRegularity, pathRegular, pathControlIndex));
				}
				EventAssignerControl.Send(new EventModulePathListValueEventArgs(i));
			}
		}

		/// <summary>
		/// Any other value type is ignored and the current path list is kept.
		/// </summary>
		protected override void HandleDisplay(ValueEventArgs e)
		{
			if (e is EventModulePathListValueEventArgs i) {
				ModulePathListParams = i;
			}
		}
	}
}
