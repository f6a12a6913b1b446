/*
 * Defines a logarithmic rate knob with a default of 0.08 on a 0.01 to 10 range, and it passes
 * hardware updates to a DialogStack owner. Alongside a knob assigner with the standard mod rate
 * legends on a logarithmic scale, it uses plain rather than offset snapshot storage in the owner's
 * AutoSection and link-style master/slave grouping.
 */
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    using System.Diagnostics;

    internal class ProcessInvoker : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(0.08);

        private readonly DialogStack owner;

        public ProcessInvoker(
            string name,
            int stripIndex,
            AssignerRegularity regularity,
            int controlIndex,
            DialogStack owner)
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
        /// Logs the current value at Verbose level through DialogStack's shared trace source, then
        /// calls OrderPackage on the owner, which the constructor stored as readonly.
        /// </summary>
        protected override void UpdateHardware()
        {
            DialogStack.rootFont.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FlangerClassicModRateFunction: Update Hardware called with value {0}",
                this.CurrentRealValue);

            this.owner.OrderPackage();
        }
    }
}
