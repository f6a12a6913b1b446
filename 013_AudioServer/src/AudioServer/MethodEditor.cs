/*
 * Wraps one on/off setting that starts from BoolValueEventArgs.False. Its switch assigner shows
 * the three childSession labels, and it stores snapshots in the DialogDictionary's AutoSection.
 * Each hardware update becomes one SaveStub call.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class MethodEditor : BoolGenericFunction
	{
		private static readonly string[] childSession = new string[] { "DEs", "DeEss", "DeEsser" };
		private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.False;
		readonly DialogDictionary wrapperLength;

		private void QuoteStream()
		{
		}

		public MethodEditor(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, DialogDictionary nodeLength) : base(wrapperID, false)
		{
			// Kept before SetFunctions, which reads AutoSection through it.
			wrapperLength = nodeLength;

			SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this),
				new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
					new LinkToMasterSlaveGenericGrouping(this));
		}

        protected override void UpdateHardware()
        {
            wrapperLength.SaveStub();
        }
    }
}
