/*
 * Holds a RackGate's external sidechain switch, starting off, and calls the gate's
 * UpdateExternalSidechain whenever the base class asks for a hardware update. Construction
 * registers a switch assigner with the external sidechain legends, snapshot storage in the gate's
 * AutoSection and linked grouping, and keeps the gate in a field for that call.
 */
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class RackGateExternalSidechainFunction : BoolGenericFunction
	{
		private readonly RackGate activeColor;
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		public RackGateExternalSidechainFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(windowCount, false)
		{
			SetFunctions(
				new SwitchGenericAssignerFunction(nameToken,
													reasonCount,
													syncObjectLength,
													activeKeywords,
													PRIRORA.DisplayUtils.StandardLegends.ExtSidechainLegends,
													this),
				new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
			activeColor = activeNames;
		}

		private void DeployAssistant()
		{
		}

		protected override void UpdateHardware()
		{
			// Logs the new value at Verbose level on the gate's shared tracer before forwarding.
			RackGate.Tracer.TraceEvent(TraceEventType.Verbose, 0, "RackGateExternalSidechainFunction: Update Hardware called with value {0}", CurrentBoolValue);
			activeColor.UpdateExternalSidechain();
		}
	}
}
