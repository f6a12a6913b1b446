using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace ViewModel
{
    /// <summary>
    /// Holds user-key labels keyed by routing id, refreshed whenever the event manager's user-key
    /// display changes.
    /// </summary>
    internal sealed class UserKeyLabels
    {
        private bool isBuilt;  // if true then the control has been built.

        private readonly Dictionary<int, string> labels = new Dictionary<int, string>();

        public UserKeyLabels()
        {
        }
        /// <summary>
        /// Gets all of the user key labels.
        /// </summary>
        public Dictionary<int, string> AllLabels { get { return labels; } }

        /// <summary>
        /// Must be called exactly once; a second call throws instead of attaching a duplicate
        /// handler.
        /// </summary>
        public void BuildControls()
        {
            if (this.isBuilt)
            {
                throw new InvalidOperationException("Assigner controls already built");
            }
            var control = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.Rack, 0, 0);
            // The handler is attached before the assignment so that a display update raised during
            // assignment is not lost.
            control.DisplayChanged += OnDisplayChanged;
            var functionId = new NetworkFunctionId("EventManagerUserKeys", AssignerRegularity.Rack, 0, 0, AssignerFunctionLocation.MainPanel);
            Assigner.TheAssigner.AssignById(control, functionId);
            this.isBuilt = true;
        }

        private void OnDisplayChanged(object sender, ValueEventArgs args)
        {
            // Updates of other argument types are ignored and leave the labels unchanged.
            var eventArgs = args as EventListValueEventArgs;
            if (eventArgs != null)
            {
                // Each update replaces the whole set, so keys absent from the new list are
                // dropped; a duplicate routing id keeps the last name.
                this.labels.Clear();

                foreach (EventValueEventArgs eventValue in eventArgs.EventList)
                {
                    this.labels[eventValue.RoutingId] = eventValue.Name;
                }

                OnLabelsChanged();
            }
        }

        /// <summary>
        /// Raised when the user key labels have changed.
        /// </summary>
        public event EventHandler LabelsChanged;

        private void OnLabelsChanged()
        {
            LabelsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
