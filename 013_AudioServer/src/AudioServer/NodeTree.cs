/*
 * Exposes a knob-controlled real value from -20 to 20 that starts at 0. It is stored with offsets
 * in the AddinCollection's AutoSection snapshots and grouped relative to a master. Each hardware
 * update writes a verbose trace of the value and then calls DisableControl on the AddinCollection
 * it holds.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class NodeTree : RealGenericFunction
	{
		private readonly AddinCollection fc;

		public NodeTree(string session, int id, AssignerRegularity functionLockout, int group,
			AddinCollection fc) : base(outputLength, -20, 20)
		{
			this.fc = fc;

			SetFunctions(
				new KnobGenericAssignerFunction(session, functionLockout, id, group, 
					DisplayAs.Value
					, DisplayUtils.StandardLegends.FxInputGainLegends
					, this),				
				new OffsetRealSnapshotStorageGenericStorage(this, fc.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		static readonly RealValueEventArgs outputLength = new RealValueEventArgs(0);

		protected override void UpdateHardware()
		{
			AddinCollection.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "BusCompInputGainFunction: Update Hardware called with value {0}", CurrentRealValue);

			fc.DisableControl();
		}
		
	}
}
