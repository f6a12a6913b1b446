/*
 * A 0 to 100 knob function for the chorus width, created and stored by a ResourceStream block. It
 * uses the standard effect width legends, keeps snapshots in the block's AutoSection and takes
 * part in relative grouping.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class ChorusGuitarWidthFunction : RealGenericFunction
    {
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(50.0);

        private ResourceStream reasonInitialized;

        public ChorusGuitarWidthFunction(string nameToken, int reasonCount,
            AssignerRegularity syncObjectLength, int activeKeywords, ResourceStream activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords,
                    DisplayAs.DisplayAsReal,
                    PRIRORA.DisplayUtils.StandardLegends.FxWidthLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));

            // UpdateHardware uses this owner to run SearchRegistry.
            this.reasonInitialized = activeNames;
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            ResourceStream.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ChorusGuitarWidthFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            // SearchRegistry divides the value by 100 and writes the result as the DSP width, so
            // the default 50 becomes 0.5.
            this.reasonInitialized.SearchRegistry();
        }
    }
}
