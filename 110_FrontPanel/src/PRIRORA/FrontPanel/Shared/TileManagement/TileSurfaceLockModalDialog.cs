/*
 * Acts as a modal dialog display that shows nothing and instead locks the tile surface while a
 * question or error-report dialog is up. Display sets the read-only TileSurfaceLockMode function
 * to true for dialogs that need an answer, and Hide sets it back to false. m_isLocked keeps the
 * same value from being sent twice. The interface events have empty accessors, so this display
 * never raises status changes or responses.
 */
namespace PRIRORA.FrontPanel.Shared.TileManagement
{
    using System;
    using System.Diagnostics;
    using Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.NetworkTypes;

    public class TileSurfaceLockModalDialog : IModalDialogDisplay
    {
        private readonly ReadonlyBoolAssignerFunction m_lockFunction;

        private static readonly SeverityTraceSource ms_traceSource = new SeverityTraceSource("TileSurfaceLockModalDialog", SourceLevels.Information);

        /// <summary>
        /// Tracks the last value sent, so repeated Display or Hide calls send nothing new.
        /// </summary>
        private bool m_isLocked;


        public TileSurfaceLockModalDialog()
        {
            m_lockFunction = new ReadonlyBoolAssignerFunction("TileSurfaceLockMode", AssignerRegularity.Present, 0, 0, BoolValueEventArgs.False);
        }


        /// <summary>
        /// Handlers added here are discarded, so subscribers never hear from this display.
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


        public void Display(DisplayData displayData)
        {
            switch (displayData.Type)
            {
                // Informational dialogs leave the surface as it is.
                case DialogType.Info:
                case DialogType.Success:
                case DialogType.Warning:
                    break;

                // Dialogs that wait for a response lock the tiles; a second one while already
                // locked changes nothing.
                case DialogType.ErrorReportRequired:
                case DialogType.Yn:
                case DialogType.Ynns:
                    this.TryLockTiles(displayData.Type);
                    break;
                default:
                    ms_traceSource.TraceEvent(TraceEventType.Error, 0, $"Don't know how to handle the dialog type '{displayData.Type}'");
                    break;
            }
        }


        /// <summary>
        /// Any id unlocks, so with several overlapping dialogs the first Hide releases the lock.
        /// </summary>
        public void Hide(Guid id)
        {
            this.TryUnlockTiles();
        }


        private void TryLockTiles(DialogType type)
        {
            ms_traceSource.TraceEvent(TraceEventType.Verbose, 0, "TryLockTiles for " + type);
            if (!m_isLocked)
            {
                m_isLocked = true;
                this.m_lockFunction.SendValue(true);
                ms_traceSource.TraceEvent(TraceEventType.Information, 0, "Locked tiles for " + type);
            }
        }


        private void TryUnlockTiles()
        {
            ms_traceSource.TraceEvent(TraceEventType.Verbose, 0, "TryUnlockingTiles");
            if (m_isLocked)
            {
                m_isLocked = false;
                m_lockFunction.SendValue(false);
                ms_traceSource.TraceEvent(TraceEventType.Information, 0, "Unlocked tiles");
            }
        }
    }
}
