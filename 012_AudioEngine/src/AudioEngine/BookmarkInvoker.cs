using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

/*
    External 051 card firmware update: function array subsystem

    Define function for update button
 */

namespace AudioEngine
{
    internal sealed class BookmarkInvoker : AssignerFunction
    {
        /// <summary>
        /// Constructor for BookmarkInvoker.
        /// </summary>
        /// <param name="owner">Owner GroupTree.</param>
        public BookmarkInvoker(GroupTree owner)
            : base("External051CardFirmwareUpdate",
                  AssignerRegularity.Firmware,
                  AssignerRegularityHelper.ToRegular(AssignerRegularity.Firmware, owner.BlacklightPortIndex),
                  (int)owner.CardIndex,
                  DisplayAs.Button,
                  null,
                  InputValidity.Always,
                  OutputValidity.Always,
                  DisplayUnits.None,
                  LedColourType.None,
                  resetOnNoInitReg: true)
        {
            _owner = owner;
        }

        // Inherit AssignableFunction
        protected override void Input(ValueEventArgs e)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested external 051 card firmware update.");
            // Only one update can run at a time. A refused request is only logged, and the button
            // does nothing more.
            if (!TeltanexTable.DetachBookmark(SetProgressPopup, (int)_owner.CardIndex, _owner.FullFilePath, _owner.CurrentVersion, _owner.RequiredVersion))
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            }
        }

        /// <summary>
        /// Send an update for the progress.  This will use the popup region of our version display.
        /// </summary>
        /// <param name="success">Indicate if the progress has ended in failure.</param>
        /// <param name="buildNumber">Version root string.</param>
        /// <param name="progress">Progress to display.</param>
        private void SetProgressPopup(bool success, string buildNumber, int progress)
        {
            // success and progress are forwarded to the version popup region of the display.
            SendToDisplays(new ProgressPopupValueEventArgs(success, buildNumber, progress));
        }
        private readonly GroupTree _owner;
    }
}
