/*
 * Two assigner functions that connect effects rack state to displays. NetworkInvoker only outputs:
 * it sends available and used DSP percentages when it is built and on each SendUsage call.
 * ConditionProvider takes SetEffectsRackSlotValueEventArgs input and applies it to its slot
 * through ToggleMenu. Its UpdateDisplay gathers the slot's current state into a single
 * EffectsRackSlotContentValueEventArgs. Both classes log unexpected input through the shared
 * NetworkQueue.timerMap trace source.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	#region EffectsRackDspUsageAssignerFunction

	/// <summary>
	/// Displays  the DSP usage  for an effects rack.
	/// </summary>
	internal class NetworkInvoker : AssignerFunction
	{
		/// <summary>
		/// The rack whose SavePartition and FreeProcess values SendUsage converts with
		/// LineType.BuildAssistant.
		/// </summary>
		private readonly NetworkQueue effectsRack;

        /// <summary>
        /// The base call passes InputValidity.Invalid and OutputValidity.Valid, so this function
        /// only feeds displays and is not meant to take input.
        /// </summary>
        public NetworkInvoker(string longName, AssignerRegularity regularity, int raw, int seq, NetworkQueue effectsRack)
            : base(longName, regularity, raw, seq, DisplayAs.EffectsRackDspUsage, null, InputValidity.Invalid, OutputValidity.Valid, DisplayUnits.None, LedColourType.Default, true)
		{
			this.effectsRack = effectsRack;
			// Sending once here gives displays a value before any later SendUsage call.
			SendUsage();
		}

		#region AssignerFunction Overrides
		/// <summary>
		/// Any input is only traced as an error; no state changes and nothing is sent.
		/// </summary>
		protected override void Input(ValueEventArgs theValue)
		{
			NetworkQueue.timerMap.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EffectsRackDspUsageAssignerFunction.Input called, but doesn't expect input");
		}
		#endregion

        #region Functions
        public void SendUsage()
		{
			// Available usage comes from SavePartition and used usage from FreeProcess. Both pass
			// through the same conversion before they are sent together in one event.
			double availableDSPPercentage = LineType.BuildAssistant(effectsRack.SavePartition);
			double usedDSPPercentage = LineType.BuildAssistant(effectsRack.FreeProcess);

			SendToDisplays(new EffectsRackDspUsageValueEventArgs(availableDSPPercentage, usedDSPPercentage));
		}

		#endregion
	}
	#endregion // EffectsRackDspUsageAssignerFunction


	#region EffectsRackSlotAssignerFunction

	/// <summary>
	/// Displays  the content of an effects rack slot and enables setting the effects rack slot's content.
	/// </summary>
	internal class ConditionProvider : AssignerFunction
	{
		private readonly EffectsRackSlot effectsRackSlot;

        public ConditionProvider(string thumbnail, AssignerRegularity primaryVector, int bogus, int seq, EffectsRackSlot effectsRackSlot)
            : base(thumbnail, primaryVector, bogus, seq, DisplayAs.EffectsSlot, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.Default, true)
		{
			this.effectsRackSlot = effectsRackSlot;
		}

		#region AssignerFunction Overrides
		protected override void Input(ValueEventArgs theValue)
		{
			var valueEventArgs = theValue as SetEffectsRackSlotValueEventArgs;
			// Input of the wrong type is logged and ignored, so the slot keeps its current
			// content.
			if ( valueEventArgs == null )
			{
				NetworkQueue.timerMap.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EffectsRackSlotAssignerFunction.Input() called, but ValueEventArgs is wrong type");
				return;
			}

			// The change is marked FormatChangeType.UserAction. A false result is only traced at
			// Verbose level, and this method sends no display update either way.
			if ( !effectsRackSlot.ToggleMenu(valueEventArgs.EffectsRackType, valueEventArgs.NumSlaves, valueEventArgs.NumLegsPerSlave, valueEventArgs.FormatId, true, true, true, true, FormatChangeType.UserAction, true) )
				NetworkQueue.timerMap.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "EffectsRackSlotAssignerFunction.Input failed to set slot {0}", effectsRackSlot);
		}
		#endregion
		
		#region Functions
		public void UpdateDisplay()
		{
			// The slot's state is read through out parameters. slaveNum is used only for the chip
			// load below, while legNum goes into the display event.
			effectsRackSlot.UnregisterFunction(out EffectsRackType rackType, out int slaveNum, out int legNum);
			effectsRackSlot.EditDrive(out AssignerRegularity vector, out int raw, out AssignerRegularity rack, out List<int> results);
			string formatName = effectsRackSlot.FormatLabel;
			string[] legNames = effectsRackSlot.ComponentFullLabels;
			int formatId = effectsRackSlot.FindStream();

			// If RegisterDisk is true, the value passed to BuildAssistant is FindStore(rackType)
			// times slaveNum. For example, 10 with 3 slaves gives 30. Otherwise 0 is passed.
			double chipLoad = LineType.BuildAssistant(effectsRackSlot.RegisterDisk ? LineType.FindStore(rackType) * slaveNum : 0d);

			SendToDisplays(new EffectsRackSlotContentValueEventArgs(rackType, legNum, formatId, vector, raw, rack, results, chipLoad, formatName, legNames));
		}
		#endregion
	}
	#endregion // EffectsRackSlotAssignerFunction
}
