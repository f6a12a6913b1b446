/*
 * Keeps a map from routing id to name for the event manager user keys. FreeCondition must be
 * called only once: it creates an event assigner control, subscribes to its display changes and
 * assigns it to the user-keys network function. Each display change that carries an event list
 * swaps in a fresh map and raises firstUserData.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace ViewModel {
    internal sealed class ToolbarSetToolboxSite {
        private bool controlsBuilt;
        /// <summary>
        /// The reference is swapped as a whole rather than edited, and volatile makes the new
        /// reference visible to other threads reading AllLabels.
        /// </summary>
        private volatile Dictionary<int, string> labels = new Dictionary<int, string>();

        public ToolbarSetToolboxSite() {
        }

        public Dictionary<int, string> AllLabels {
            get { return labels; }
        }

        public void FreeCondition() {
            // A second call throws, which prevents a duplicate control and a second subscription.
            if (controlsBuilt)
                throw new InvalidOperationException("Assigner controls already built");

            var usercont = new EventAssignerControl("EventManagerUserKeysControl",
                AssignerRegularity.PathLiveGlobal, 0, 0);
            usercont.DisplayChanged += OnDisplayChanged;

            var function = new NetworkFunctionId("EventManagerUserKeys",
                AssignerRegularity.PathLiveGlobal,
                0, 0, AssignerFunctionLocation.Array);
            Assigner.TheAssigner.AssignById(usercont, function);
            controlsBuilt = true;
        }

        /// <summary>
        /// Other argument kinds are ignored. A duplicate routing id keeps the last name seen.
        /// </summary>
        private void OnDisplayChanged(object sender, ValueEventArgs e) {
            if (e is EventListValueEventArgs eventArgs) {
                var newLabels = new Dictionary<int, string>();
                foreach (EventValueEventArgs list in eventArgs.EventList)
                    newLabels[list.RoutingId] = list.Name;
                labels = newLabels;
                RaiseLabelsChanged();
            }
        }

        public event EventHandler firstUserData;

        private void RaiseLabelsChanged() {
            firstUserData?.Invoke(this, EventArgs.Empty);
        }
    }
}
