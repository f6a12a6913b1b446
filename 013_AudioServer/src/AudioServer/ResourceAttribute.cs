/*
 * Defines a real knob spanning -90 to 90 with a default of -70.8, and it passes hardware updates
 * to a SolutionTree owner. The constructor keeps the owner and gives SetFunctions a mod-depth knob
 * assigner with the standard feedback legends, offset snapshot storage in the owner's AutoSection,
 * and offset-relative master/slave grouping.
 */
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    using System.Diagnostics;

    internal class ResourceAttribute : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(-70.8);

        private SolutionTree owner;

        public ResourceAttribute(
            string name,
            int stripIndex,
            AssignerRegularity regularity,
            int controlIndex,
            SolutionTree owner)
            : base(defaultValue, -90.00, 90.0, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    DisplayAs.ModDepth,
                    StandardLegends.FeedbackLegends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Traces the current value at Verbose level through SolutionTree's shared trace source,
        /// then calls DetachCommand on the stored owner.
        /// </summary>
        protected override void UpdateHardware()
        {
            SolutionTree.rootFont.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FlangerPanningFeedbackFunction: Update Hardware called with value {0}",
                this.CurrentRealValue);

            this.owner.DetachCommand();
        }
    }
}
