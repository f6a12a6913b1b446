/*
 * Built like ProjectManager: the DiskEventArgs base gets all constructor arguments plus the
 * childSession labels. The kept DialogDictionary receives one UpdateTeltanex call on each hardware
 * update.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;

namespace AudioServer
{
	internal class RegistryResolver : DiskEventArgs
	{
		private static readonly string[] childSession = new string[] { "DeIN", "DeEsser IN" };
		readonly DialogDictionary wrapperLength;

		private void QuoteStream()
		{
		}

		public RegistryResolver(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, bool nodeLength, DialogDictionary nextReason) : 
				base(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength, nextReason, FunctionAttribute.currentKeywords, childSession)
		{
			// Holds the same DialogDictionary passed to the base.
			wrapperLength = nextReason;
		}

        protected override void UpdateHardware()
        {
            wrapperLength.UpdateTeltanex();
        }
    }
}
