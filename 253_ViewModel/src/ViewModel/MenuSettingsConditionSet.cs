/*
 * Holds the current event labels keyed by routing id, filled from display updates of an assigner
 * control that AttachDialog registers once through Assigner.TheAssigner. Each update carrying an
 * event list replaces the whole dictionary and then raises nextHandler, while other update types
 * are ignored.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	internal sealed class MenuSettingsConditionSet
	{
		private bool initialised;
		private readonly Dictionary<int, string> allLabels = new Dictionary<int, string>();

		public MenuSettingsConditionSet()
		{
		}

		/// <summary>
		/// Returns the field itself, so readers see it being cleared and refilled by
		/// OnDisplayChanged.
		/// </summary>
		public Dictionary<int, string> AllLabels
		{
			get { return allLabels; }
		}

		public void AttachDialog()
		{
			if (initialised)
			{
				throw new InvalidOperationException("Assigner controls already built");
			}

			EventAssignerControl control = new EventAssignerControl("EventManagerUserKeysControl", AssignerRegularity.GlobalControl, 0, 0);
			control.DisplayChanged += OnDisplayChanged;
			FunctionId functionId = new FunctionId("EventManagerUserKeys", AssignerRegularity.GlobalControl, 0, 0);

			Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.EventorAssignerDialog);
			initialised = true;
		}

		private void OnDisplayChanged(object sender, ValueEventArgs args)
		{
			EventListValueEventArgs eventListArgs = args as EventListValueEventArgs;
			if (eventListArgs != null)
			{
				allLabels.Clear();
				foreach (EventValueEventArgs eventArgs in eventListArgs.EventList)
				{
					// Indexer assignment means a repeated routing id keeps the last name instead
					// of throwing.
					allLabels[eventArgs.RoutingId] = eventArgs.Name;
				}
				RaiseLabelsChanged();
			}
		}

		public event EventHandler nextHandler;

		private void RaiseLabelsChanged()
		{
			EventHandler handler = nextHandler;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
