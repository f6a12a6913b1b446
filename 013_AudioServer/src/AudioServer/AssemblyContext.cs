/*
 * A real-valued generic function defaulting to 500, with bounds supplied by the caller, shown as
 * an integer knob and linked master/slave. Each hardware update calls FreeBitmap on the owning
 * DockingPaneHelper.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AssemblyContext : RealGenericFunction
    {
        private static readonly string[] legends = new[] { "Max", "Max BPM" };

        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(500.0);

        private readonly DockingPaneHelper owner;

        public AssemblyContext(string name, AssignerRegularity regularity, int regular, int instance, DockingPaneHelper pane, double minValue, double maxValue) : base(defaultValue, minValue, maxValue, double.NaN, double.NaN)
        {
            owner = pane;
            // IsScaleLog = false selects a non-logarithmic knob scale, unlike ConnectionTree's
            // logarithmic one; snapshots go to the pane's AutoSection.
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, instance, DisplayAs.Int, legends, this) { IsScaleLog = false },
                         new SnapshotStorageGenericStorage(this, pane.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant() { }

        protected override void UpdateHardware()
        {
            owner.FreeBitmap();
        }
    }
}
