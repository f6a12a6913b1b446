/*
 * Defines a real knob with a default of 80 on a 0 to 100 range, and it hands hardware updates to a
 * SolutionTree owner. The constructor keeps the owner and passes SetFunctions a mod-depth knob
 * assigner with three local legends, offset snapshot storage in the owner's AutoSection, and
 * offset-relative master/slave grouping.
 */
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    using System.Diagnostics;

    internal class OutlineSettings : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(80);

        /// <summary>
        /// The legends run from the shortest form of one label to the longest.
        /// </summary>
        private static readonly string[] legends =
        {
            "PnDp",
            "PanDepth",
            "Pan Depth",
        };

        private SolutionTree owner;

        public OutlineSettings(
            string name,
            int stripIndex,
            AssignerRegularity regularity,
            int controlIndex,
            SolutionTree owner)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    DisplayAs.ModDepth,
                    legends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Traces the current value at Verbose level through SolutionTree's shared trace source,
        /// then calls ProcessToolbox on the stored owner.
        /// </summary>
        protected override void UpdateHardware()
        {
            SolutionTree.rootFont.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FlangerPanningPanDepthFunction: Update Hardware called with value {0}",
                this.CurrentRealValue);

            this.owner.ProcessToolbox();
        }
    }
}
