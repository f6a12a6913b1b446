/*
 * Sends a graph of EQ band coefficients to displays and takes no input. The constructor disables
 * input, sizes one slot per band and sends the initial state. DisableEditor fills one band's slot
 * and CloseAssistant sets a flag carried with the graph; each can either send right away or leave
 * sending to a later call. Every send copies the array, reads the current sample rate from
 * SystemSettingsViewer and includes the flag.
 */
using System.Linq;
using PRIRORA.AudioServer.Common.HTTPLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Platform;
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.Routers.Remote;

namespace AudioServer
{
    class QueueCollection : DisableableAssignerFunction
    {
        readonly EQGraphValueEventArgs.EQBiquadParams[] currentKeywordsAndparentLock;
        readonly int firstLockAndparentLock;
        bool rootIdAndparentLock;

        public QueueCollection(string activeSession,
                AssignerRegularity parentLock,
                int optionsCache,
                int managerCollection,
                int valuesPosition)
            : base(activeSession,
                  parentLock,
                  optionsCache,
                  managerCollection,
                  DisplayAs.FilterEQ, null,
                  InputValidity.Expected,
                  OutputValidity.Expected,
                  DisplayUnits.DecibelsExceptForTrim)
        {
            SetInputValidity(InputValidity.Disabled, true);
            firstLockAndparentLock = valuesPosition;
            rootIdAndparentLock = true;
            // Slots hold default entries until DisableEditor writes them, and the constructor's
            // initial send carries those defaults.
            currentKeywordsAndparentLock = new EQGraphValueEventArgs.EQBiquadParams[valuesPosition];
            InsertActivity();
        }

        override protected void Input(ValueEventArgs e)
        {
            // Input is never acted on; any call only logs an error trace.
            TextFileStream.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FiltEQGraphAssignerFunction.Input called, but doesn't expect input");
        }

        /// <param name="activeSession">index of band</param>
        /// <param name="parentLock">the EQ biquad coefficients A-E</param>
        public void DisableEditor(int activeSession, BiquadCoeffs parentLock, double optionsCache, bool managerCollection = true)
        {
            // activeSession must be within 0 to band count minus 1, or the array write throws
            // IndexOutOfRangeException. To update several bands with one send, pass
            // managerCollection false for all but the last, for example bands 0 to 2 with false
            // and band 3 with true.
            currentKeywordsAndparentLock[activeSession] = new EQGraphValueEventArgs.EQBiquadParams(parentLock.CoeffA, parentLock.CoeffB,
                parentLock.CoeffC, parentLock.CoeffD, parentLock.CoeffE, optionsCache);
            if (managerCollection)
                InsertActivity();
        }

        public void CloseAssistant(bool activeSession, bool parentLock = true)
        {
            rootIdAndparentLock = activeSession;
            if (parentLock)
                InsertActivity();
        }

        private void InsertActivity()
        {
            // ToList copies the slots, so DisableEditor writing a slot after this send does not
            // alter the list already sent.
            this.SendToDisplays(new EQGraphValueEventArgs(
                currentKeywordsAndparentLock.ToList(),
                SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate(),
                rootIdAndparentLock)
                );
        }
    }
}
