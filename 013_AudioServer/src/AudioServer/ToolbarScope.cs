/*
 * Holds a RackGate's filters-in switch, starting off, and forwards each change to the gate's
 * UpdateFiltersIn. It registers a switch assigner with the dynamics filters-in legends and
 * snapshot storage in the gate's AutoSection. It groups through
 * BoolRelativeMasterSlaveGenericGrouping, where the other switches use
 * LinkToMasterSlaveGenericGrouping.
 */
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ToolbarScope : BoolGenericFunction
	{
		private readonly RackGate valuesToken;
		private static readonly BoolValueEventArgs optionsToken = BoolValueEventArgs.False;

		public ToolbarScope(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(optionsToken, false)
		{
			valuesToken = activeNames;
			SetFunctions(
				new SwitchGenericAssignerFunction(nameToken,
													syncObjectLength,
													reasonCount,
													activeKeywords,
													PRIRORA.DisplayUtils.StandardLegends.DynFiltersInLegends,
													this),
				new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new BoolRelativeMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant()
		{
		}

		protected override void UpdateHardware()
		{
			RackGate.Tracer.TraceEvent(TraceEventType.Verbose, 0, "RackGateFiltersInFunction: Update Hardware called with value {0}", CurrentBoolValue);
			valuesToken.UpdateFiltersIn();
		}
	}
}
