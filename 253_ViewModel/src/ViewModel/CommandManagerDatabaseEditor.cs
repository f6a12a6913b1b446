/*
 * Builds one event assigner control, registers it with the global assigner, and keeps an
 * id-to-name label map in step with the event lists that the control reports. InsertXmlFile must
 * run once before any labels arrive. Each event-list update replaces the whole map and then raises
 * timerHandle, so listeners can re-read AllLabels.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace ViewModel
{
    /// <summary>
    /// Keeps track of labels for events.
    /// Fires notice to accessing objects when the labels are updated.
    /// </summary>
    internal sealed class CommandManagerDatabaseEditor
    {
        /// <summary>
        /// Set only after AssignById returns. A second InsertXmlFile call throws instead of
        /// creating and assigning another control. If assignment throws, the flag stays false and a
        /// retry is allowed.
        /// </summary>
        private bool controlsBuilt;

        // local mapping
        private readonly Dictionary<int, string> labels = new Dictionary<int, string>();

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see it cleared and refilled by later
        /// updates.
        /// </summary>
        public Dictionary<int, string> AllLabels
        {
            get { return labels; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandManagerDatabaseEditor()
        {
        }

        /// <summary>
        /// Builds AssignerControls and registers for keeping them informed.
        /// </summary>
        public void InsertXmlFile()
        {
            if (controlsBuilt)
            {
                throw new InvalidOperationException("Assigner controls already built");
            }

            var control = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.GlobalState, 0, 0);
            control.DisplayChanged += OnDisplayChanged;
            var id = new FunctionId("EventManagerUserKeys", AssignerRegularity.GlobalState, 0, 0);
            Assigner.TheAssigner.AssignById(control, id, AssignerFunctionLocation.Event);

            controlsBuilt = true;
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Any other ValueEventArgs subtype is ignored: the labels stay as they are and no
            // notification is raised.
            var eventListEventArgs = e as EventListValueEventArgs;
            if (eventListEventArgs != null)
            {
                // Clearing first drops ids that are missing from the new list. Because the indexer
                // overwrites, a repeated RoutingId keeps the last name: items (3, "A") then (3,
                // "B") leave labels[3] == "B".
                labels.Clear();

                foreach (EventValueEventArgs item in eventListEventArgs.EventList)
                {
                    labels[item.RoutingId] = item.Name;
                }

                OnLabelsChanged();
            }
        }

        public event EventHandler timerHandle;

        private void OnLabelsChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler handler = timerHandle;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
