/*
 * Wraps one on/off setting that starts from BoolValueEventArgs.True. A switch assigner shows the
 * childSession labels, snapshots go to the DialogDictionary's AutoSection, and grouping links to a
 * master. Each hardware update becomes one OrderConfig call.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;

namespace AudioServer
{
	internal class ContextInfo : BoolGenericFunction
	{
		private static readonly string[] childSession = new string[] { "Splt", "Split" };
		private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.True;
		readonly DialogDictionary wrapperLength;
		private void QuoteStream()
		{

		}

		public ContextInfo(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DialogDictionary nodeLength) : base(wrapperID, false)
		{

			// Set first because the storage built in the next call reads AutoSection from it.
			wrapperLength = nodeLength;

			SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this),
				new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}
		
		protected override void UpdateHardware()
        {
            wrapperLength.OrderConfig();
        }
    }
}
