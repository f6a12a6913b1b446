/*
 * Base class for per-tile assignments that redo their work whenever the console-wide tile test
 * mode changes. The constructor creates an event control for the tile and assigns it to the
 * "TileTestMode" network function. On Control Room Core family builds the function is read from
 * the current server, and otherwise it is read locally. Each display change carrying a
 * TileTestModeType value is reduced to on or off. Only a change in that flag updates InTestMode,
 * logs the transition and calls the subclass's DoAssignment.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.ControlSurfaceInfo
{
    /// <summary>
    /// Base class for tile assignments that support test mode.
    /// </summary>
    public abstract class TileAssignment
    {
        private static readonly SeverityTraceSource Source = new SeverityTraceSource(nameof(TileAssignment), System.Diagnostics.SourceLevels.Information);
        private bool _inTestMode;
        private readonly int _tileId;

        /// <summary>
        /// Complete the assignment.
        /// </summary>
        protected abstract void DoAssignment();

        /// <summary>
        /// Test mode flag.
        /// </summary>
        protected bool InTestMode
        {
            get => _inTestMode;
            private set => _inTestMode = value;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tileId">Tile Id making the assignment.</param>
        protected TileAssignment(int tileId)
        {
            this._tileId = tileId;

            var tileMode = new EventAssignerControl("TileAssignment Test Mode Monitor", AssignerRegularity.PerConsole, 0, tileId);
            tileMode.DisplayChanged += QuoteActivity;

            var location = Options.Options.IsControlRoomCoreFamily ? AssignerFunctionLocation.CurrentServer : AssignerFunctionLocation.Here;

            Assigner.TheAssigner.AssignById(tileMode, new NetworkFunctionId("TileTestMode", AssignerRegularity.PerConsole, 0, 0, location));
        }

        private void QuoteActivity(object sender, ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<TileTestModeType> testModeType)
            {
                // Any mode other than Off counts as test mode, so switching from Soak to
                // Interactive leaves the flag true and does not rerun DoAssignment.
                var newMode = testModeType.EnumValue != TileTestModeType.Off;
                if (newMode != InTestMode)
                {
                    InTestMode = newMode;
                    Source.TraceEvent(System.Diagnostics.TraceEventType.Information,
                        $@"Tile 0x{this._tileId:x4} going {(newMode ? "into" : "out of")} test mode.");

                    DoAssignment();
                }
            }
        }
    }
}
