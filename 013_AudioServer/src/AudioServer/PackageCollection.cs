/*
 * Exposes a knob for a real value from 0 to 24 that starts at 0 and is shown with the dynamics
 * knee legends. It is kept in the ClientSet's AutoSection snapshots, and each change reaches the
 * ClientSet through ShowXmlFile.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class PackageCollection : RealGenericFunction
	{
		private readonly ClientSet clientSet;
		
		public PackageCollection(string session, AssignerRegularity functionLockout, int group, int id,
			ClientSet clientSet) : base(outputLength, 0.00, 24, 0.01f)
		{
			this.clientSet = clientSet;

			SetFunctions(
				new KnobGenericAssignerFunction(session, functionLockout, group, id,
					DisplayAs.Value
					, DisplayUtils.StandardLegends.DynKneeLegends
					, this),
				new OffsetRealSnapshotStorageGenericStorage(this, clientSet.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		/// <summary>
		/// The default of 0 sits at the bottom of the range.
		/// </summary>
		static readonly RealValueEventArgs outputLength = new RealValueEventArgs(0);

		protected override void UpdateHardware()
		{
			clientSet.ShowXmlFile();
		}		
	}
}
