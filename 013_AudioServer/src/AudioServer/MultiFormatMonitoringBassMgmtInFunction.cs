using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Utils.Assigner;

namespace AudioServer
{
    /// <summary>
    /// The Multi-format Monitoring Bass Management function.
    /// </summary>
    internal class MultiFormatMonitoringBassMgmtInFunction : BoolGenericFunction
    {
        /// <summary>
        /// The default is off, meaning LF is not sent to the sub.
        /// </summary>
        private static readonly string[] s_legends = { "LF", "LF to SUB" };

        private static readonly BoolValueEventArgs s_defaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// The parent console.
        /// </summary>
        private readonly Console2 console;

        #region Constructors and Destructor

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="name">The function name.</param>
        /// <param name="surface">The surface the function lives on.</param>
        /// <param name="backGroup">The back group.</param>
        /// <param name="member">The back group member.</param>
        /// <param name="console">A pointer to the console.</param>
        public MultiFormatMonitoringBassMgmtInFunction(string name, AssignerRegularity surface, int backGroup, int member, Console2 console)
            : base(s_defaultValue, false)
        {
            this.console = console;

            // This setting is stored in snapshots on the console's auto section and follows
            // master/slave links.
            this.SetFunctions(
                new SwitchGenericAssignerFunction(name, surface, backGroup, member, s_legends, this),
                new SnapshotStorageGenericStorage(this, console.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion Constructors and Destructor

        #region Methods

        /// <summary>
        /// Called when the control value is updated, updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            Console2.Tracer.TraceEvent(TraceEventType.Verbose, 0, "MultiFormatMonitoringBassMgmtInFunction: Update Hardware called with value {0}", this.CurrentBoolValue);
            // The console reads the current state itself, so this call passes no value.
            this.console.UpdateBassManagement();
        }

        #endregion Methods
    }
}
