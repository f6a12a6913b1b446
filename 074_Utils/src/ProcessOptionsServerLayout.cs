/*
 * Keeps the state of one rotation slot: the optional sequence number of its current file and a
 * per-type history of file events. PrintStub moves the slot to a new sequence number,
 * UncheckMethod appends timestamped events, and QuoteReference reads the history to decide whether
 * the slot's file counts as unreadable. The copy constructor gives the copy its own event lists.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib.FileRotate;
namespace PRIRORA.UtilsLib
{
    public sealed class ProcessOptionsServerLayout
    {
        private readonly TraceSource trace;
        private readonly ServerTreeServerLayout history;
        private ulong? currentSequenceNumber;

        public ProcessOptionsServerLayout(TraceSource trace)
        {
            this.trace = trace;
            history = new ServerTreeServerLayout();
        }

        public ProcessOptionsServerLayout(ProcessOptionsServerLayout other)
        {
            this.trace = other.trace;
            this.history = new ServerTreeServerLayout(other.DisconnectAspect);
            this.currentSequenceNumber = other.currentSequenceNumber;
        }

        public ulong? DeployIcon
        {
            get { return currentSequenceNumber; }
        }

        /// <summary>
        /// Returns false and changes nothing only when the slot already holds exactly this number.
        /// Otherwise it hands back the old value (null for a fresh slot) and stores the new one.
        /// Example: current 7 and argument 7 gives false; current 7 and argument 8 gives true with
        /// previous 7.
        /// </summary>
        internal bool PrintStub(ulong sequenceNumber, out ulong? previousSequenceNumber)
        {
            if (currentSequenceNumber.GetValueOrDefault() == sequenceNumber & currentSequenceNumber.HasValue)
            {
                previousSequenceNumber = null;
                return false;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0, "Replacing sequence number {0} with {1}.", currentSequenceNumber, sequenceNumber);
            previousSequenceNumber = currentSequenceNumber;
            currentSequenceNumber = sequenceNumber;
            return true;
        }

        public ServerTreeServerLayout DisconnectAspect
        {
            get { return history; }
        }

        public bool QuoteReference
        {
            get
            {
                // True only when a number is set, a failed read exists and no write came after it.
                // Example: last failed read at 12 with last write at 10 gives true; with a write
                // at 12 or later it gives false.
                if (!DeployIcon.HasValue) { return false; }
                ClientTreeServerLayout lastFailedRead = DisconnectAspect.GenerateDockingPane(PRIRORA.UtilsLib.FileRotate.FileEvent.FailedRead);
                if (lastFailedRead == null) { return false; }
                ClientTreeServerLayout lastWrite = DisconnectAspect.GenerateDockingPane(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulWrite);
                return lastWrite == null || lastWrite.PrintStub < lastFailedRead.PrintStub;
            }
        }

        /// <summary>
        /// Always returns true. The ArgumentException from the history still passes through when
        /// the sequence number is below that of the latest stored event.
        /// </summary>
        public bool UncheckMethod(uint sequenceNumber, PRIRORA.UtilsLib.FileRotate.FileEvent eventType, string path)
        {
            DisconnectAspect.SortReference(new ClientTreeServerLayout(sequenceNumber, path, eventType, DateTime.Now));
            return true;
        }
    }
}
