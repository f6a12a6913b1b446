/*
 * A real-valued generic function fixed to the range 20 to 20000 and starting at the top of it,
 * shown as a frequency knob with the standard low-pass legends. Storage and grouping are
 * factor-based, and each hardware update calls CloneClient on the owning ServerQueue.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConnectionTree : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(20000.0);
        private readonly ServerQueue owner;

        public ConnectionTree(string name, AssignerRegularity regularity, int regular, int instance, ServerQueue pane) : base(defaultValue, 20.0, 20000.0, double.NaN, double.NaN)
        {
            owner = pane;
            // On a logarithmic scale the three-decade range spreads evenly, so 200 and 2000 sit
            // one third and two thirds of the way from 20 to 20000.
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, instance, DisplayAs.DisplayAsFreq, StandardLegends.LpfFreqLegends, this, false,
                                                         ScaleType.Logarithmic, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown),
                         new FactorRealSnapshotStorageGenericStorage(this, pane.AutoSection),
                         new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant() { }

        protected override void UpdateHardware()
        {
            owner.CloneClient();
        }
    }
}
