/*
 * Turns modal dialog show and hide requests into locking and unlocking of all tiles through
 * TileManager. Display locks only for surface-lock and blocking-operation dialogs, logs an error
 * for unknown types and ignores prompt and progress dialogs. Hide unlocks no matter which dialog
 * id it gets. One isLocked flag turns repeated locks or unlocks into no-ops, so a single Hide
 * undoes any number of Displays.
 */
using System;
using System.Diagnostics;
using PRIRORA.ModalDialogLib;
using PRIRORA.Severity;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Handle lock tiles dialog message
    /// </summary>
    public class LockTilesModalDialogDisplay : IModalDialogDisplay
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("LockTilesModalDialogDisplay", SourceLevels.Information);

        /// <summary>
        /// True from a lock call until the next unlock; repeated or nested dialogs do not stack.
        /// </summary>
        private bool isLocked;

        #region IModalDialogDisplay Interface Methods

        /// <summary>
        /// These accessors discard every handler, so subscribers never get status changes or
        /// responses from this display.
        /// </summary>
        event DialogStatusChangeEventHandler IModalDialogDisplay.DialogStatusChange
        {
            add
            {
            }
            remove
            {
            }
        }

        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            add
            {
            }
            remove
            {
            }
        }

        public void Display( DisplayData displayData )
        {
            switch ( displayData.Type )
            {
                // Types not listed below end up here and leave the lock state unchanged.
                default:
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        string.Format(
                            "Don't know how to handle the dialog type '{0}'",
                            displayData.Type));
                    return;
                case DialogType.PasswordChangePrompt:
                case DialogType.Progress:
                case DialogType.UserPrompt:
                case DialogType.PasswordPrompt:
                    // Not handled
                    return;
                case DialogType.SurfaceLock:
                case DialogType.BlockingOperation:
                    break;
            }

            TryLockTiles( displayData.Type );
        }

        /// <summary>
        /// The id is not checked, so hiding any dialog releases the lock even if a different dialog
        /// set it.
        /// </summary>
        public void Hide( Guid id )
        {
            TryUnlockTiles();
        }
        #endregion

        #region Private Members
        private void TryLockTiles(DialogType dialogType)
        {
            trace.TraceEvent( TraceEventType.Verbose, 0, "TryLockTiles for " + dialogType );

            // We don't get notifications for tiles being plugged in or removed, 
            // so don't attempt to track the number of tiles we locked.
            if ( !isLocked )
            {
                this.isLocked = true;
                TileManager.Instance.LockTiles();
                trace.TraceEvent( TraceEventType.Information, 0, "Locked tiles for " + dialogType );
            }
        }

        private void TryUnlockTiles()
        {
            trace.TraceEvent( TraceEventType.Verbose, 0, "TryUnlockingTiles" );
            if ( isLocked )
            {
                isLocked = false;
                TileManager.Instance.UnlockTiles();
                trace.TraceEvent( TraceEventType.Information, 0, "Unlocked tiles" );
            }
        }
        #endregion
    }
}
