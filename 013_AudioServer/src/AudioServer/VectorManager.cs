/*
 * Exposes a knob from 0 to 100 that starts at 100 and is shown with the mix legends in the
 * RatioTwoZroothPercentage format. Values are saved in the AddinCollection's AutoSection snapshots
 * and grouped by offset. Each hardware update writes a verbose trace before calling
 * AttachDirectory on the AddinCollection.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class VectorManager : RealGenericFunction
	{
		private readonly AddinCollection fc;

		public VectorManager(string session, int id, AssignerRegularity functionLockout, int group,
			AddinCollection fc) : base(outputLength, 0, 100)
		{
			this.fc = fc;

			SetFunctions(
				new KnobGenericAssignerFunction(session, functionLockout, id, group, 
					DisplayAs.RatioTwoZroothPercentage
					, DisplayUtils.StandardLegends.FxMixLegends
					, this),				
				new OffsetRealSnapshotStorageGenericStorage(this, fc.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		static readonly RealValueEventArgs outputLength = new RealValueEventArgs(100);

		protected override void UpdateHardware()
		{
			AddinCollection.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "BusCompMixFunction: Update Hardware called with value {0}", CurrentRealValue);

			fc.AttachDirectory();
		}		
	}
}
