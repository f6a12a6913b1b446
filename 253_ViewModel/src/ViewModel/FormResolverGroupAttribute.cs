/*
 * Registers an EventAssignerControl with the assigner and keeps the latest event names keyed by
 * routing id. PublishGroup must be called once to start this. After that, each event-list display
 * change replaces the label dictionary and raises propStoreLength, so subscribers can rebuild from
 * AllLabels.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace ViewModel
{
    internal sealed class FormResolverGroupAttribute
    {
        /// <summary>
        /// Guards PublishGroup so the control is registered at most once; a second call throws
        /// InvalidOperationException.
        /// </summary>
        private bool controlsBuilt;

        private readonly Dictionary<int, string> labels;

        /// <summary>
        /// Returns the live dictionary itself, so readers see it cleared and refilled on the next
        /// display change.
        /// </summary>
        public Dictionary<int, string> AllLabels
        {
            get { return labels; }
        }

        public FormResolverGroupAttribute()
        {
            controlsBuilt = false;
            labels = new Dictionary<int, string>();
        }

        public void PublishGroup()
        {
            if (controlsBuilt)
            {
                throw new InvalidOperationException("Assigner controls already built");
            }

            EventAssignerControl node = new EventAssignerControl("EventManagerUserKeysControl",
                AssignerRegularity.GlobalPortion1, 0, 0);
            // The handler is attached before the control is assigned, so a display change raised
            // during assignment still reaches it.
            node.DisplayChanged += OnDisplayChanged;

            FunctionId id = new FunctionId("EventManagerUserKeys",
                AssignerRegularity.GlobalPortion1, 0, 0);
            Assigner.TheAssigner.AssignById(node, id,
                AssignerFunctionLocation.Nav1Ch4Slots5To8);

            controlsBuilt = true;
        }

        private void OnDisplayChanged(object sender, ValueEventArgs args)
        {
            EventListValueEventArgs eventListValueEventArgs = args as EventListValueEventArgs;
            // Display changes that are not event lists are ignored and leave the labels as they
            // were.
            if (eventListValueEventArgs != null)
            {
                this.labels.Clear();

                foreach (EventValueEventArgs valueEventArgs in eventListValueEventArgs.EventList)
                {
                    // Uses indexer assignment, so a repeated routing id keeps the last name
                    // instead of throwing.
                    this.labels[valueEventArgs.RoutingId] = valueEventArgs.Name;
                }

                OnLabelsChanged();
            }
        }

        public event EventHandler propStoreLength;


        private void OnLabelsChanged()
        {
            EventHandler eventHandler = propStoreLength;
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
