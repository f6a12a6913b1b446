/*
 * Defines the release-time knob of an automatic gain block, shown in milliseconds, with a default
 * of 250 and the numbers 10 and 1200 given to the base after it. A hardware update calls the
 * owner's ReduceDeployment. That method converts this function's current value to float and writes
 * it as ReleaseMs under the owner's lock, and it skips the write while no DSP object exists.
 */
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// AutoGain release function class.
    /// </summary>
    internal class IconDictionary : PRIRORA.GenericFunctionLib.RealGenericFunction
    {
        public IconDictionary(string queryHeader, int currentKeywords, PRIRORA.NetworkTypes.AssignerRegularity firstUserData, int timerMap, EmulatorDictionary nodeLength) : base(wrapperID, 10, 1200, double.NaN, double.NaN)
        {
            captionDisposed = nodeLength;
            SetFunctions(new GenericAssignerFunction[] { new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Milliseconds, StandardLegends.DynReleaseLegends, this) }, new PRIRORA.GenericFunctionLib.GenericStorage[] { new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection) }, new PRIRORA.GenericFunctionLib.GenericGrouping[] { new LinkToMasterSlaveGenericGrouping(this) });
        }
        protected override void UpdateHardware()
        {
            captionDisposed.ReduceDeployment();
        }
        private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(250);
        private readonly EmulatorDictionary captionDisposed;
    }
}
