/*
 * Red LED assigner function that lights only when every registered GroupEditor's bool value is
 * true, and logs each on/off transition. NavigateReference supplies the editors and subscribes to
 * their lockHandle events, which trigger the recomputation. A Recall switch input sets every
 * editor to the opposite of the LED state: all false when lit, all true when dark.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Collections;

namespace AudioServer
{
	internal class ControlSerializer : DisableableAssignerFunction
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("GlobalRehearsalMode", SourceLevels.Information);
		private readonly Dictionary<int, GroupEditor> rootData;

		private static readonly string[] InitialPropNamecache = {"Rehs", "Rehearse", "Global Rehearse Mode"};
		private bool managerCache;

		public ControlSerializer(
			string namecount, 
			AssignerRegularity dcmState,
			int overallInputChannelCount, 
			int activeForegroundTextures,
			int textureStoresFlags)
			: base(
			namecount, 
			dcmState, 
			overallInputChannelCount, 
			activeForegroundTextures, 
			DisplayAs.Led, 
			LedValueEventArgs.Off, 
			InputValidity.Immediate, 
			OutputValidity.Immediate, 
			DisplayUnits.None, 
			LedColourType.Red)
		{
			AddLegends(InitialPropNamecache);
			// The passed count only presizes the dictionary.
			rootData = new Dictionary<int, GroupEditor>(textureStoresFlags);
		}

		public void NavigateReference(IDictionary<int, GroupEditor> registeredGenericFunctions)
		{
			rootData.AddRange(registeredGenericFunctions);
			foreach (var item in rootData)
				item.Value.lockHandle += GenerateProject;
		}

		private void GenerateProject(object sender, EventArgs e)
		{
			// All over an empty set is true, but this only runs when a registered editor raises
			// its event.
			var newState = rootData.Values.All(n => n.CurrentBoolValue.BoolValue);
			SendToDisplays(newState == true ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}

		public override void SendToDisplays(ValueEventArgs e)
		{
			base.SendToDisplays(e);

			var newStateValue = e as LedValueEventArgs;
			var currentState = managerCache;
			// Any event that is not an LED event counts as off.
			managerCache = newStateValue?.LedStatus == LedStatus.On;

			if (currentState != managerCache)
			{
				Log.TraceEvent(TraceEventType.Information, 0, "Global Rehearsal Mode is turned " + (managerCache ? "On" : "Off"));
			}
		}

		protected override void Input(ValueEventArgs e)
		{
			if (!(e is SwitchValueEventArgs switchValue))
				return;

			// Only Recall presses act; other switch events and non-switch inputs are ignored.
			if (switchValue.SwitchValue != SwitchEventType.Recall)
				return;

			// The state is read once so every editor gets the same target value.
			var value = managerCache;
			foreach (var gec in rootData.Values)
				gec.SetValue(value == true ? BoolValueEventArgs.False : BoolValueEventArgs.True, false);
		}
	}
}
