/*
 * Holds a map from user-key routing id to name. The map is filled from the event list that an
 * EventAssignerControl reports once JoinAspect has assigned it to the EventManagerUserKeys
 * function. Each event-list update replaces the whole map and then raises parentVersion.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    sealed class BuilderListStubLoader
    {
		bool controlsBuilt;
        readonly Dictionary<int, String> labels = new Dictionary<int,string>();

		public BuilderListStubLoader()
		{
		}

		/// <summary>
		/// Returns the live dictionary itself, so callers see later updates; enumerating it while a
		/// display change refills it throws.
		/// </summary>
		public Dictionary<int, String> AllLabels
		{
			get { return labels; }
		}

        public void JoinAspect()
		{
			if (controlsBuilt)
			{
				throw new InvalidOperationException("Assigner controls already built");
			}
            var assignerControl = new EventAssignerControl("EventManagerUserKeysControl",
                AssignerRegularity.assignerRegularityNoIntegerData, 0, 0);
            assignerControl.DisplayChanged += this.OnDisplayChanged;
            var fid = new FunctionId("EventManagerUserKeys", AssignerRegularity.assignerRegularityNoIntegerData, 0, 0);
            Assigner.TheAssigner.AssignById(assignerControl, fid, AssignerFunctionLocation.assignerFunctionLocButtonControl);
            // Set only after AssignById returns, so if the assignment throws, a second call is
            // still allowed.
            this.controlsBuilt = true;
		}

        void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // ValueEventArgs of any other type are ignored and leave the map as it was; within one
            // list, a repeated routing id keeps the last name.
            EventListValueEventArgs userKeyMapEventListValueEventArgs = e as EventListValueEventArgs;
            if (userKeyMapEventListValueEventArgs != null)
            {
                this.labels.Clear();
                foreach (EventValueEventArgs eventValue in userKeyMapEventListValueEventArgs.EventList) this.labels[eventValue.RoutingId] = eventValue.Name;
                this.RaiseLabelsChanged();
            }
        }

        public event EventHandler parentVersion;

		private void RaiseLabelsChanged()
		{
			EventHandler handler = this.parentVersion;
			if (handler != null) handler(this, EventArgs.Empty);
		}
    }
}
