/*
 * Declares the event argument types and an interface for exit, shutdown and stack dump requests
 * and for exit progress reports.
 */
using System;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    public class ExitRequestedEventArgs : EventArgs
    {
        public ExitRequestedEventArgs()
        {

        }

        /// <summary>
        /// Stays false unless a caller sets it, since the constructor assigns nothing.
        /// </summary>
        public bool Shutdown { get; set; }
    }

    public class ExitProgressEventArgs : EventArgs
    {
        public ExitProgressEventArgs()
        {

        }
        public Guid Guid { get; set; }
        /// <summary>
        /// Any int is accepted; no range is enforced here.
        /// </summary>
        public int Progress { get; set; }
    }

    public interface IPelberiaDelegate
    {
        event EventHandler StackDumpRequested;
        event EventHandler<ExitRequestedEventArgs> ExitRequested;

        void TriggerSelfExit();
        void TriggerRemoteExit();
        void TriggerSelfShutdown();
        void TriggerRemoteShutdown();
        void TriggerStackDump();
        void UpdateExitProgress(int progress);
    }
}
