/*
 * Wraps one setting through the DiskEventArgs base, which receives every constructor argument
 * together with the childSession labels. This class keeps only the DialogDictionary, and each
 * hardware update calls EnableSelection on it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;

namespace AudioServer
{
    internal class ProjectManager : DiskEventArgs
    {
        readonly DialogDictionary wrapperLength;
        private static readonly string[] childSession = new string[] {"IN", "Gate IN"};
        private void QuoteStream()
        {
        }

        /// <summary>
        /// The bool parameter and the DialogDictionary both go to the base, along with
        /// FunctionAttribute.currentKeywords.
        /// </summary>
        public ProjectManager(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, bool nodeLength, DialogDictionary nextReason) : 
				base(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength, nextReason, FunctionAttribute.currentKeywords, childSession)
        {
            // Holds the same DialogDictionary that the base received.
            wrapperLength = nextReason;
        }
        
        protected override void UpdateHardware()
        {
            wrapperLength.EnableSelection();
        }

    }
}
