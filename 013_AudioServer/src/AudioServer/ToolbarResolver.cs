/*
 * Provides a real-valued function ranging from 0.0 to 100.0 with a default of 50.0, shown as a
 * knob. Its snapshot storage is given the manager's ResolveDeployment, and each hardware update
 * logs the current value and asks the manager to connect the project.
 */
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.Utils;

namespace AudioServer
{
    class ToolbarResolver : RealGenericFunction
    {
        /// <summary>
        /// Kept so that UpdateHardware can call ConnectProject on the manager passed to the
        /// constructor.
        /// </summary>
        private BookmarkManager manager;

        public ToolbarResolver(string name, int id, AssignerRegularity regularity, int index, BookmarkManager bookmarkManager)
                    : base(DefaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            manager = bookmarkManager;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, id, index, DisplayAs.RealAsPC,
                                                         Legends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, bookmarkManager.ResolveDeployment),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        /// <summary>
        /// Default of 50.0 is the midpoint of the 0.0 to 100.0 range.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50.0);
        private static readonly string[] Legends = { "Comp", "Compression" };
        protected override void UpdateHardware()
        {
            // Logged at Verbose level with the current value before the project connect.
            BookmarkManager.logSet.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ListenMicCompAmountFunction: Update Hardware called with value {0}", CurrentRealValue);
            manager.ConnectProject();
        }
    }
}
