using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// The event manager's state list display: the server sends the states of events, sources and
    /// destinations as they enter or leave (only the changes), and this keeps the last state of
    /// each one the event list holds, and shows those of the selected event, source and destination.
    /// </summary>
    public class EventStatesDisplayViewModel : AssignerControlViewModel
    {
        private readonly object _syncObject = new object();
        private readonly EventListDisplayViewModel _listViewModel;
        private readonly EventDisplayViewModel _selectedEventViewModel;
        private readonly EventSourceDisplayViewModel _selectedEventSourceViewModel;
        private readonly EventDestinationDisplayViewModel _selectedEventDestinationViewModel;
        private readonly Dictionary<int, bool> _eventStates = new Dictionary<int, bool>();
        private readonly Dictionary<Tuple<int, int>, bool> _sourceStates = new Dictionary<Tuple<int, int>, bool>();
        private readonly Dictionary<Tuple<int, int>, bool> _destinationStates = new Dictionary<Tuple<int, int>, bool>();

        public EventStatesDisplayViewModel(EventListDisplayViewModel listViewModel,
                                           EventDisplayViewModel selectedEventViewModel,
                                           EventSourceDisplayViewModel selectedEventSourceViewModel,
                                           EventDestinationDisplayViewModel selectedEventDestinationViewModel)
        {
            _listViewModel = listViewModel;
            _selectedEventViewModel = selectedEventViewModel;
            _selectedEventSourceViewModel = selectedEventSourceViewModel;
            _selectedEventDestinationViewModel = selectedEventDestinationViewModel;

            _selectedEventViewModel.EventChanged += (sender, e) => OnSelectedStatesChanged();
            _selectedEventSourceViewModel.EventSourceChanged += (sender, e) => OnPropertyChanged(nameof(SelectedEventSourceState));
            _selectedEventDestinationViewModel.EventDestinationChanged += (sender, e) => OnPropertyChanged(nameof(SelectedEventDestinationState));
        }

        /// <summary>
        /// Whether the selected event is in; false when no event is selected or no state of it came.
        /// </summary>
        public bool SelectedEventState
        {
            get
            {
                var selectedEvent = _selectedEventViewModel.Event;
                return selectedEvent != null && StateOf(_eventStates, selectedEvent.UniqueId);
            }
        }

        /// <summary>
        /// Whether the selected source of the selected event is in.
        /// </summary>
        public bool SelectedEventSourceState
        {
            get
            {
                var selectedEvent = _selectedEventViewModel.Event;
                var selectedSource = _selectedEventSourceViewModel.EventSource;
                return selectedEvent != null && selectedSource != null &&
                       StateOf(_sourceStates, Tuple.Create(selectedEvent.UniqueId, selectedSource.UniqueId));
            }
        }

        /// <summary>
        /// Whether the selected destination of the selected event is in.
        /// </summary>
        public bool SelectedEventDestinationState
        {
            get
            {
                var selectedEvent = _selectedEventViewModel.Event;
                var selectedDestination = _selectedEventDestinationViewModel.EventDestination;
                return selectedEvent != null && selectedDestination != null &&
                       StateOf(_destinationStates, Tuple.Create(selectedEvent.UniqueId, selectedDestination.UniqueId));
            }
        }

        private bool StateOf<TKey>(Dictionary<TKey, bool> states, TKey key)
        {
            lock (_syncObject)
            {
                return states.TryGetValue(key, out var state) && state;
            }
        }

        /// <summary>
        /// Applies each state in the order sent; a state of an event, source or destination the
        /// event list does not hold is dropped.
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            var stateList = e as EventStateListValueEventArgs;
            if (stateList?.States == null)
            {
                return;
            }

            lock (_syncObject)
            {
                foreach (var state in stateList.States)
                {
                    if (state is EventSourceStateValueEventArgs sourceState)
                    {
                        if (_listViewModel.EventSourceWithUniqueIds(sourceState.EventUniqueId, sourceState.ModuleUniqueId) != null)
                        {
                            _sourceStates[Tuple.Create(sourceState.EventUniqueId, sourceState.ModuleUniqueId)] = sourceState.State;
                        }
                    }
                    else if (state is EventDestinationStateValueEventArgs destinationState)
                    {
                        if (_listViewModel.EventDestinationWithUniqueIds(destinationState.EventUniqueId, destinationState.ModuleUniqueId) != null)
                        {
                            _destinationStates[Tuple.Create(destinationState.EventUniqueId, destinationState.ModuleUniqueId)] = destinationState.State;
                        }
                    }
                    else if (state != null && _listViewModel.EventWithUniqueId(state.EventUniqueId) != null)
                    {
                        _eventStates[state.EventUniqueId] = state.State;
                    }
                }
            }

            OnSelectedStatesChanged();
        }

        private void OnSelectedStatesChanged()
        {
            OnPropertyChanged(nameof(SelectedEventState));
            OnPropertyChanged(nameof(SelectedEventSourceState));
            OnPropertyChanged(nameof(SelectedEventDestinationState));
        }
    }
}
