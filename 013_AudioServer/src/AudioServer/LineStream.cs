/*
 * Defines a real knob with a default of 50 on a 0 to 100 range, and it passes hardware updates to
 * its EditorContext owner. The constructor keeps the owner and gives SetFunctions a mod-depth knob
 * assigner with the standard mod depth legends, offset snapshot storage in the owner's
 * AutoSection, and offset-relative master/slave grouping.
 */
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    using System.Diagnostics;

    internal class LineStream : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(50.0);

        private EditorContext owner;

        public LineStream(
            string name,
            int stripIndex,
            AssignerRegularity regularity,
            int controlIndex,
            EditorContext owner)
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
                    StandardLegends.ModDepthLegends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Traces the current value at Verbose level through EditorContext's shared trace source,
        /// then calls SplitDrive on the owner that the constructor stored.
        /// </summary>
        protected override void UpdateHardware()
        {
            EditorContext.rootFont.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FlangerBandsplitModDepthFunction: Update Hardware called with value {0}",
                this.CurrentRealValue);

          this.owner.SplitDrive();
        }
    }
}
