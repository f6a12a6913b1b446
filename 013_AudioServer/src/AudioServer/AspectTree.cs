/*
 * Defines the attack-time knob of an automatic gain block. It is a real-valued function with a
 * default of 1, and the base also receives 0.3 and 100 after that default. The constructor builds
 * its knob, offset snapshot storage and master/slave link grouping. Whenever the framework asks it
 * to update hardware, it calls the owning block's UpdateAttack and keeps no copy of the value
 * itself.
 */
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// AutoGain attack function class.
    /// </summary>
    internal class AspectTree : PRIRORA.GenericFunctionLib.RealGenericFunction
    {
        public AspectTree(string queryHeader, int currentKeywords, PRIRORA.NetworkTypes.AssignerRegularity firstUserData, int timerMap, AutoGainProcessingBlock nodeLength) : base(wrapperID, 0.3, 100, double.NaN, double.NaN)
        {
            captionDisposed = nodeLength;
            // Reads nodeLength.AutoSection during construction, so the owner must already expose
            // it when this function is created.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.DisplayAsTime, StandardLegends.DynAttackLegends, this), new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }
        protected override void UpdateHardware()
        {
            captionDisposed.UpdateAttack();
        }
        private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(1);
        private readonly AutoGainProcessingBlock captionDisposed;
    }
}
