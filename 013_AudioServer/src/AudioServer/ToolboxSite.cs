/*
 * Exposes a knob for a real value from -48 to 0 that uses the dynamics threshold legends and
 * starts at the top of the range. It is stored with offsets in the ClientSet's AutoSection
 * snapshots, and each change is forwarded through ClientSet.ReplacePane.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class ToolboxSite : RealGenericFunction
	{
		private readonly ClientSet clientSet;
		
		public ToolboxSite(string session, AssignerRegularity functionLockout, int group, int id,
			ClientSet clientSet) : base(outputLength, -48, 0)
		{
			this.clientSet = clientSet;

			SetFunctions(
				new KnobGenericAssignerFunction(session, functionLockout, group, id,
					DisplayAs.Value
					, DisplayUtils.StandardLegends.DynThresholdLegends
					, this),
				new OffsetRealSnapshotStorageGenericStorage(this, clientSet.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		static readonly RealValueEventArgs outputLength = new RealValueEventArgs(0);

		protected override void UpdateHardware()
		{
			clientSet.ReplacePane();
		}		
	}
}
