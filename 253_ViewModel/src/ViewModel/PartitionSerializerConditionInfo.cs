/*
 * Keeps a map from routing id to event name, fed by the display changes of an event assigner
 * control. LoadCondition creates that control, subscribes FormatLine to it and binds it to the
 * EventManagerUserKeys function. It may run only once. Each event-list update replaces the whole
 * map and raises outputDisposed.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace ViewModel
{
    internal sealed class PartitionSerializerConditionInfo
    {
        /// <summary>
        /// Set after the control is built. It makes a second LoadCondition call throw.
        /// </summary>
        private bool activeManager;

        private readonly Dictionary<int, string> wrapperSet = new Dictionary<int, string>();

        public PartitionSerializerConditionInfo()
        {
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later updates and its contents change on
        /// every refresh.
        /// </summary>
        public Dictionary<int, string> AllLabels
        {
            get { return wrapperSet; }
        }

        public void LoadCondition()
        {
            if (activeManager)
            {
                throw new InvalidOperationException("Assigner controls already built");
            }

            var d = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.Global, 0, 0);
            d.DisplayChanged += FormatLine;

            var e = new FunctionId("EventManagerUserKeys", AssignerRegularity.Global, 0, 0);
            Assigner.TheAssigner.AssignById(d, e, AssignerFunctionLocation.RecentCalls);

            activeManager = true;
        }

        private void FormatLine(object activeManager, ValueEventArgs wrapperSet)
        {
            // Updates of other ValueEventArgs types are ignored.
            var d = wrapperSet as EventListValueEventArgs;

            if (d != null)
            {
                // The map is cleared first, so names whose routing ids are gone are removed. If an
                // id repeats, the last name wins.
                this.wrapperSet.Clear();
                foreach (EventValueEventArgs i in d.EventList)
                {
                    this.wrapperSet[i.RoutingId] = i.Name;
                }
                CheckMenu();
            }
        }

        public event EventHandler outputDisposed;

        private void CheckMenu()
        {
            EventHandler d = outputDisposed;
            if (d != null)
            {
                d(this, EventArgs.Empty);
            }
        }
    }
}
