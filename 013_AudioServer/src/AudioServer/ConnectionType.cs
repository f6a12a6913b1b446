using PRIRORA.AudioServer.Logging;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Pan divergence knob, stored with snapshots.
    /// </summary>
    internal class ConnectionType : RealGenericFunction
    {
        private readonly DockingPaneLayout layout;

        //A generic function that turns an input event into a pan divergence value from 0 to 100 percent.
        public ConnectionType(string name, AssignerRegularity regularity, int channel, int index, DockingPaneLayout paneLayout)
            : base(defaultValue, 0d, 100d, double.NaN, double.NaN, false)
        {
            layout = paneLayout;
            
            // The knob uses a linear scale in steps of 1 percent, and linked knobs share the real
            // value.
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.PanDivergence, StandardLegends.PanDivergenceLegends, this, false, ScaleType.LinearScale, double.NaN, double.NaN, 1, DisplayUnits.Percentage, KnobGenericAssignerFunction.LinkBehaviour.Real),  
                                        new SnapshotStorageGenericStorage(this, layout.SortPlugin),
                                        new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// This static is initialised before the base constructor call that reads it, because
        /// static initialisers run before any instance construction.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(75);

        // A change to this value affects hardware.
        protected override void UpdateHardware()
        {
            // Every value change, including a snapshot recall, calls DisconnectPackage on the
            // layout.
            layout.DisconnectPackage();
        }
    }
}
