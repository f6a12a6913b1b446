/*
 * Defines a real-valued knob with a default of 100 on a 0 to 100 range, and it hands each hardware
 * update to its SymbolStream owner. The constructor stores the owner. It then gives SetFunctions a
 * knob assigner shown as mod depth with the standard FX mix legends, offset snapshot storage bound
 * to the owner's AutoSection, and offset-relative master/slave grouping.
 */
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    using System.Diagnostics;

    internal class ConfigManager : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(100.0);

        private SymbolStream owner;

        public ConfigManager(
            string name,
            int stripIndex,
            AssignerRegularity regularity,
            int controlIndex,
            SymbolStream owner)
            : base(defaultValue, 0.0, 100.00, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    DisplayAs.ModDepth,
                    StandardLegends.FxMixLegends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Traces the current value at Verbose level through SymbolStream's shared trace source,
        /// then calls ExitStub on the stored owner. The owner does the real work for each update,
        /// so it must have been set by the constructor before this runs.
        /// </summary>
        protected override void UpdateHardware()
        {
            SymbolStream.rootFont.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FlangerEnvelopeMixFunction: Update Hardware called with value {0}",
                this.CurrentRealValue);

            this.owner.ExitStub();
        }
    }
}
