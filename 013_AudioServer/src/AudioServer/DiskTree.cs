/*
 * Exposes a real-valued generic function that starts at 1.0, shown as a linear slider graph with
 * the attack legend set. Its value is kept in section-keyed snapshot storage with no grouping.
 * Each hardware update calls DeleteNetwork on the domain loader supplied at construction.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.DomainLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class DiskTree : RealGenericFunction
    {
        private readonly ControlAttribute.DomainLoader activeAddress;
        #region private static readonly RealValueEventArgs WrapperID = new RealValueEventArgs(1.0);
           private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(1.0);
        #endregion

        /// <summary>
        /// The base receives the initial value 1.0 together with 0.3 and 100 and two NaN arguments;
        /// the knob itself is linear with no display units.
        /// </summary>
        public DiskTree(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap,  ControlAttribute.DomainLoader nodeLength,AutoSection nextReason)
            :base(wrapperID, 0.3, 100, double.NaN, double.NaN, false)
        {
            // The loader is required because UpdateHardware calls it unconditionally.
            PriroraAssert.Assert(nodeLength != null);
            activeAddress = nodeLength;

            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    queryHeader, 
                    currentKeywords, 
                    firstUserData, 
                    timerMap, 
                    DisplayAs.SliderGraph, 
                    StandardLegends.DynAttackLegends, 
                    this,
                    false,
                    ScaleType.Linear, 
                    Double.NaN, 
                    Double.NaN, 
                    1,
                    DisplayUnits.None),
                new OffsetRealSnapshotStorageGenericStorage(this, nextReason),

                new NoGenericGrouping(this));
        }

        #region protected override void UpdateHardware()
        protected override void UpdateHardware()
        {
            // Called with no arguments, so the loader itself decides what to apply.
            activeAddress.DeleteNetwork();
        }
        #endregion
    }
}
