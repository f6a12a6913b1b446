/*
 * Defines the minimum-BPM knob for a BuilderDictionary owner, displayed with DisplayAs.Hostname
 * and labelled "Min" or "Min BPM". Unlike its siblings, it takes the two numbers after the default
 * from its caller rather than fixing them. The default of 30 stays constant. Each hardware update
 * calls the owner's UncheckTeltanex.
 */
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Minimum BPM function class.
    /// </summary>
    internal class ServerType : PRIRORA.GenericFunctionLib.RealGenericFunction
    {
        /// <summary>
        /// The caller supplies nextReason and parentQuery for the base, and nothing here checks the
        /// fixed default of 30 against them.
        /// </summary>
        public ServerType(string queryHeader, PRIRORA.NetworkTypes.AssignerRegularity currentKeywords, int firstUserData, int timerMap, BuilderDictionary nodeLength, double nextReason, double parentQuery) : base(wrapperID, nextReason, parentQuery, double.NaN, double.NaN)
        {
            wrapperLength = nodeLength;
            SetFunctions(new GenericAssignerFunction[] { new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.Hostname, childSession, this) }, new PRIRORA.GenericFunctionLib.GenericStorage[] { new SnapshotStorageGenericStorage(this, nodeLength.AutoSection) }, new PRIRORA.GenericFunctionLib.GenericGrouping[] { new LinkToMasterSlaveGenericGrouping(this) });
        }

        private void QuoteStream()
        {
        }
        protected override void UpdateHardware()
        {
            wrapperLength.UncheckTeltanex();
        }
        private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(30);
        private static readonly string[] childSession = { "Min", "Min BPM" };
        private readonly BuilderDictionary wrapperLength;
    }
}
