/*
 * Defines the low-pass filter frequency knob for a BuilderDictionary owner. Its default is 20000,
 * and 20 and 20000 go to the base after it, so a new instance starts at the upper end. Unlike the
 * linear knobs, it uses a logarithmic knob scale, factor-based snapshot storage and
 * factor-relative grouping. Each hardware update calls the owner's GenerateView, and this class
 * keeps only the owner reference.
 */
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Low-pass filter frequency function class.
    /// </summary>
    internal class PathList : PRIRORA.GenericFunctionLib.RealGenericFunction
    {
        public PathList(string queryHeader, PRIRORA.NetworkTypes.AssignerRegularity currentKeywords, int firstUserData, int timerMap, BuilderDictionary nodeLength) : base(wrapperID, 20, 20000, double.NaN, double.NaN)
        {
            wrapperLength = nodeLength;
            // The storage reads nodeLength.AutoSection here, so the owner must already expose it
            // when this function is built.
            SetFunctions(new GenericAssignerFunction[] { new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.LogByteHex, StandardLegends.LpfFreqLegends, this, false, ScaleType.Logarithmic) }, new PRIRORA.GenericFunctionLib.GenericStorage[] { new FactorRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection) }, new PRIRORA.GenericFunctionLib.GenericGrouping[] { new FactorRelativeMasterSlaveGenericGrouping(this, null) });
        }

        private void QuoteStream()
        {
        }
        protected override void UpdateHardware()
        {
            wrapperLength.GenerateView();
        }
        private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(20000);
        private readonly BuilderDictionary wrapperLength;
    }
}
