using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace ViewModel
{
    /// <summary>
    /// Has a local Assigner control to harvest Event list data from the Console, and provides event handling
    /// for same.
    /// </summary>
    internal sealed class DockingPaneTreeActivityService
    {
        /// <summary>
        /// Guards LoadActivity so the event control is created and assigned only once.
        /// </summary>
        private bool controlsBuilt = false;
        private volatile Dictionary<int, string> eventLabels = new Dictionary<int, string>();

        /// <summary>
        /// Returns the current dictionary, not a copy; it is replaced by a newly built one on the
        /// Assigner thread whenever a new event list arrives.
        /// </summary>
        public Dictionary<int, string> AllLabels => eventLabels;

        /// <summary>
        /// Event raised when the label count might have changed.
        /// </summary>
        public event EventHandler logCount;

        // ------------------------------ Methods ------------------------------

        public void LoadActivity()
        {
            if (controlsBuilt)
            {
                // A second call would register another control and another handler, so labels
                // would be rebuilt twice for each packet.
                throw new InvalidOperationException("Assigner controls already built");
            }

            // This gets our event list
            EventAssignerControl eventControl = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.PerConsole, 0, 0);

            // The handler is attached before AssignById so that a display packet arriving right
            // after assignment is not missed.
            eventControl.DisplayChanged += OnDisplayChanged;
            FunctionId functionId = new FunctionId("EventManagerUserKeys", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(eventControl, functionId, AssignerFunctionLocation.AudioServer);

            // Remember that the Assigner control has been built
            controlsBuilt = true;
        }

        // Notification that a function display packet was received by the Assigner
        // (in another thread).
        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            EventListValueEventArgs eventList = e as EventListValueEventArgs;
            if (eventList != null)
            {
                // Building a new dictionary makes it mirror the latest list, so events deleted on
                // the console drop out; readers only ever see a complete list.
                Dictionary<int, string> labels = new Dictionary<int, string>();
                foreach (EventValueEventArgs item in eventList.EventList)
                {
                    // Keyed by routing id, so a duplicate id keeps the name of the last entry
                    // instead of throwing.
                    labels[item.RoutingId] = item.Name;
                }
                eventLabels = labels;
                // Let parent know it needs to update
                RaiseLabelsChanged();
            }
        }

        private void RaiseLabelsChanged()
        {
            logCount?.Invoke(this, EventArgs.Empty);
        }
    }
}
