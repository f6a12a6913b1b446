/*
 * Wraps one numeric setting shown as an integer knob. The base receives RealValueEventArgs(0), -48
 * and 0, so the values passed are non-positive. Offset storage and grouping follow, and each
 * hardware update calls QuoteDialog on the DialogDictionary.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ProjectDesigner : RealGenericFunction
    {
        readonly DialogDictionary wrapperLength;
		static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0);
		private void QuoteStream()
		{
		}

		public ProjectDesigner(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DialogDictionary nodeLength)
			: base(wrapperID, -48, 0, double.NaN, double.NaN, false)
		{
			// Set before SetFunctions reads AutoSection from it.
			wrapperLength = nodeLength;

			SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
						DisplayAs.DisplayInt, StandardLegends.DynThresholdLegends,
						this),
							new OffsetRealSnapshotStorageGenericStorage(this,
								wrapperLength.AutoSection),
							new OffsetRelativeMasterSlaveGenericGrouping(this));
		}
		

		protected override void UpdateHardware()
        {
			wrapperLength.QuoteDialog();
		}
    }
}
