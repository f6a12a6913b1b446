using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using System;
using System.Collections.Generic;

namespace ViewModel
{
    internal sealed class ControlServicePartitionOptions
    {
        private bool isBuilt = false;

        /// <summary>
        /// All labels we have heard of.
        /// </summary>
        private volatile Dictionary<int, string> allLabels = new Dictionary<int, string>();

        public Dictionary<int, string> AllLabels
        {
            get { return allLabels; }
        }

        /// <summary>
        /// Build the assigner controls that supply the event labels.
        /// </summary>
        public void RebuildPath()
        {
            // May only run once. A second call would subscribe and assign another control, so it
            // throws instead.
            if (isBuilt)
                throw new InvalidOperationException("Assigner controls already built");

            // Setup the automation control logic
            PRIRORA.AssignerLib.EventAssignerControl eventControl = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.PerConsole);

            // Listen to the control
            eventControl.DisplayChanged += OnDisplayChanged;

            // Connect to the machine
            FunctionId id = new FunctionId("EventManagerUserKeys", AssignerRegularity.PerConsole);
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(eventControl, id, AssignerFunctionLocation.Here);

            isBuilt = true;
        }

        /// <summary>
        /// Injest the event list.
        /// </summary>
        /// <param name="sender">don't care</param>
        /// <param name="e">Event list</param>
        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Only full event lists are ingested. Any other value change is ignored and leaves the
            // labels as they are.
            var events = e as EventListValueEventArgs;
            if (events != null)
            {
                // The dictionary is replaced, not merged, so events missing from the latest list
                // drop out of AllLabels.
                var labels = new Dictionary<int, string>();
                foreach (EventValueEventArgs eventValue in events.EventList)
                {
                    // Keyed by routing id. When an id appears twice, the later name wins.
                    labels[eventValue.RoutingId] = eventValue.Name;
                }
                this.allLabels = labels;

                OnAllLabelsChanged();
            }
        }

        /// <summary>
        /// Event handler called whenever the all labels changed
        /// </summary>
        public event EventHandler optionsCache;

        /// <summary>
        /// Sends event notification to the CollectionChanged event handlers.
        /// </summary>
	    private void OnAllLabelsChanged()
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler collectionChangedEvent = this.optionsCache;
            if (collectionChangedEvent != null)
                collectionChangedEvent(this, EventArgs.Empty);
        }
    }
}
