/*
 * Wraps one numeric setting shown as time on a logarithmic knob. The base receives
 * RealValueEventArgs(100), 10 and 4800, and NaN for both remaining numbers. Snapshots are stored
 * as offsets in the DialogDictionary's AutoSection, and each hardware update calls AllocatePage on
 * it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class DeviceProvider : RealGenericFunction
    {
        readonly DialogDictionary wrapperLength;
		static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(100);
		private void QuoteStream()
		{

		}

		public DeviceProvider(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DialogDictionary nodeLength)
			: base(wrapperID, 10, 4800, double.NaN, double.NaN, false)
		{

			// Stored before SetFunctions, since AutoSection is read from it there.
			this.wrapperLength = nodeLength;

			base.SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, PRIRORA.NetworkTypes.DisplayAs.DisplayTime, PRIRORA.DisplayUtils.StandardLegends.DynReleaseLegends, this, false, ScaleType.Logarithmic), new OffsetRealSnapshotStorageGenericStorage(this, wrapperLength.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
        {
            wrapperLength.AllocatePage();
		}
    }
}
