/*
 * Defines a logarithmic rate knob with a default of 0.08 on a 0.01 to 10 range, whose hardware
 * updates go to an EditorContext owner. The constructor stores the owner as readonly. It registers
 * a knob assigner with the standard mod rate legends on a logarithmic scale, plain snapshot
 * storage in the owner's AutoSection, and link-style master/slave grouping.
 */
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    using System.Diagnostics;

    internal class SymbolResolver : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(0.08);

        private readonly EditorContext owner;

        public SymbolResolver(
            string name,
            int stripIndex,
            AssignerRegularity regularity,
            int controlIndex,
            EditorContext owner)
            : base(defaultValue, 0.01, 10.0, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    DisplayAs.RisingFullIntegerQuarterCircleBalance,
                    StandardLegends.ModRateLegends,
                    this,
                    false,
                    ScaleType.Logarithmic),
                new SnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Traces the current value at Verbose level through EditorContext's shared trace source,
        /// then calls OrderPackage on the owner given to the constructor.
        /// </summary>
        protected override void UpdateHardware()
        {
            EditorContext.rootFont.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FlangerBandsplitModRateFunction: Update Hardware called with value {0}",
                this.CurrentRealValue);

            this.owner.OrderPackage();
        }
    }
}
