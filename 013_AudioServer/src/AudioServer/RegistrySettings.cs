/*
 * Exposes a knob from 0 to 1000 that starts at 0 and uses the dynamics hold legends. It is
 * displayed in milliseconds on a logarithmic scale. Its value lives in the ClientSet's AutoSection
 * snapshots, and every change is passed on through ClientSet.CloneOptions.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class RegistrySettings : RealGenericFunction
	{
		private readonly ClientSet clientSet;

		/// <summary>
		/// These public bounds of the range are also handed to base, together with a final argument
		/// of 1.
		/// </summary>
		public const double containerAvailable = 0;
		public const double lineHeader = 1000;

		public RegistrySettings(string session, AssignerRegularity functionLockout, int group, int id,
			ClientSet clientSet) : base(outputLength, containerAvailable, lineHeader, 1)
		{
			this.clientSet = clientSet;

			SetFunctions(
				new KnobGenericAssignerFunction(session, functionLockout, group, id,
					DisplayAs.Milliseconds
					, DisplayUtils.StandardLegends.DynHoldLegends
					, this, false, ScaleType.Logarithmic),
				new OffsetRealSnapshotStorageGenericStorage(this, clientSet.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		static readonly RealValueEventArgs outputLength = new RealValueEventArgs(0);

		protected override void UpdateHardware()
		{
			clientSet.CloneOptions();
		}

	}
}
