/*
 * Wraps one on/off setting that starts from BoolValueEventArgs.False. Unlike the other switches
 * here, its labels come from StandardLegends.DynPeakModeLegends, not a local array. Each hardware
 * update calls OrderRegistry.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ReferenceType : BoolGenericFunction
    {
		private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.False;
		readonly DialogDictionary wrapperLength;
		private void QuoteStream()
		{

		}

		public ReferenceType(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DialogDictionary nodeLength) : base(wrapperID, false)
		{

			// Assigned before SetFunctions dereferences it for AutoSection.
			wrapperLength = nodeLength;

			SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, StandardLegends.DynPeakModeLegends, this),
				new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			wrapperLength.OrderRegistry();
		}
	}
}
