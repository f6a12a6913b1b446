/*
 * Holds a RackGate's level mode as a RackGateLevelMode value, starting at Peak, and forwards each
 * change to the gate's UpdateLevelMode. The constructor registers an enum assigner displayed as an
 * enum, snapshot storage in the gate's AutoSection and linked grouping, then keeps the gate for
 * later update calls.
 */
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class RackGateLevelModeFunction : EnumGenericFunction<RackGateLevelMode>
	{
		private RackGate valuesToken;
		private static readonly EnumValueEventArgs<RackGateLevelMode> currentReason = EnumValueEventArgs<RackGateLevelMode>.GetEnumValueEventArgs(RackGateLevelMode.Peak);
		/// <summary>
		/// Three labels of growing length, passed to the assigner where the knob functions pass a
		/// StandardLegends set.
		/// </summary>
		private static readonly string[] nextUri = new[]
		{
			"Lvl",
			"Lvl Mode",
			"Level Mode",
		};

		public RackGateLevelModeFunction(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(currentReason, null, false)
		{
			SetFunctions(
				new EnumGenericAssignerFunction<RackGateLevelMode>(nameToken,
																	syncObjectLength,
																	reasonCount,
																	activeKeywords,
																	nextUri,
																	this,
																	DisplayAs.DisplayAsEnum),
				new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
			valuesToken = activeNames;
		}

		private void DeployAssistant()
		{
		}

		protected override void UpdateHardware()
		{
			RackGate.Tracer.TraceEvent(TraceEventType.Verbose, 0, "RackGateLevelModeFunction: Update Hardware called with value {0}", CurrentEnumValue);
			valuesToken.UpdateLevelMode();
		}
	}
}
