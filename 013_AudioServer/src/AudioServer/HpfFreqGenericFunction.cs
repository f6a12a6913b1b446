using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The auto BPM block's (ServerQueue) high pass filter frequency knob: any change goes to the block's HPF update.
    /// Written from ServerQueue's calls (no file holds it; the block named it ContextLayout, the name of a block of another
    /// job), as its low pass twin ConnectionTree.cs is made: 20 Hz to 20 kHz, starting at 50 Hz as the auto BPM process does.
    /// </summary>
    internal class HpfFreqGenericFunction : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50.0);
        private readonly ServerQueue owner;

        public HpfFreqGenericFunction(string name, AssignerRegularity regularity, int regular, int instance, ServerQueue pane) : base(defaultValue, 20.0, 20000.0, double.NaN, double.NaN)
        {
            owner = pane;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, instance, DisplayAs.DisplayAsFreq, StandardLegends.HpfFreqLegends, this, false,
                                                         ScaleType.Logarithmic, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown),
                         new FactorRealSnapshotStorageGenericStorage(this, pane.AutoSection),
                         new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.UnregisterQueue();
        }
    }
}
