/*
 * Collects event names from assigner display updates into a dictionary keyed by routing id, and
 * raises generatorCache after each refresh. CopyResource connects an EventAssignerControl to the
 * "EventManagerUserKeys" function once. After that, each DisplayChanged callback replaces the
 * whole contents of the dictionary.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace ViewModel
{
    internal sealed class ComponentTokenMemoryResolver
    {
        private bool controlsBuilt = false;

        private readonly Dictionary<int, string> labels = new Dictionary<int, string>();

        public ComponentTokenMemoryResolver()
        {
        }


        /// <summary>
        /// Returns the live dictionary, not a copy, and its contents are cleared and refilled on
        /// each update.
        /// </summary>
        public Dictionary<int, string> AllLabels
        {
            get
            {
                return labels;
            }
        }


        public void CopyResource()
        {
            // A second call throws, so the control is created and subscribed only once per
            // instance.
            if (controlsBuilt)
                throw new InvalidOperationException("Assigner controls already built");

            EventAssignerControl eventAssign = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.Regular26, 0, 0);
            eventAssign.DisplayChanged += OnDisplayChanged;
            FunctionId id = new FunctionId("EventManagerUserKeys", AssignerRegularity.Regular26, 0, 0);
            Assigner.TheAssigner.AssignById(eventAssign, id, AssignerFunctionLocation.Here);
            controlsBuilt = true;
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Arguments of any other type are ignored: labels stay unchanged and no event is
            // raised.
            var events = e as EventListValueEventArgs;

            if (events != null)
            {
                // Labels are cleared first so that events no longer listed drop out. If a
                // RoutingId repeats, the last name seen is kept.
                labels.Clear();

                foreach (var eventInfo in events.EventList)
                {
                    labels[eventInfo.RoutingId] = eventInfo.Name;
                }

                OnLabelsChanged();
            }
        }

        public event EventHandler generatorCache;

        private void OnLabelsChanged()
        {
            EventHandler h = generatorCache;
            if (h != null)
                h(this, EventArgs.Empty);
        }
    }
}
