using System;
using System.Diagnostics;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Models status information about file rotation.
    /// </summary>
    public sealed class EditorManager
    {
        private readonly TraceSource traceSource;
        private readonly StubAttribute eventFactory;
        private ulong? sequenceNumber;

        /// <summary>
        /// Constructs a new file rotation status and initializes its properties.
        /// </summary>
        /// <param name="traceSource">The trace source to which we'll send trace data.</param>
        public EditorManager(TraceSource traceSource)
        {
            this.traceSource = traceSource;
            eventFactory = new StubAttribute();
        }
        /// <summary>
        /// Constructs a copy of a file rotation status.
        /// </summary>
        public EditorManager(EditorManager rotatedFileStatus)
        {
            traceSource = rotatedFileStatus.traceSource;
            // The event collection is copied into a new StubAttribute, so events added to the copy
            // are not seen by the source status.
            eventFactory = new StubAttribute(rotatedFileStatus.PublishTreeNode);
            sequenceNumber = rotatedFileStatus.sequenceNumber;
        }
        /// <summary>
        /// Gets the sequence number of a file write event that has occurred while the file is
        /// open for read. Otherwise, <see langword="null" /> if no such event has occurred after a successful
        /// write event.
        /// </summary>
        public ulong? EnableToolbar
        {
            get { return sequenceNumber; }
        }
        /// <summary>
        /// Sets <see cref="EnableToolbar" /> to a new value, and return <see langword="true" /> if and only if
        /// that is a different value from before.
        /// </summary>
        /// <param name="sequenceNumber">The sequence number of a new file write event.</param>
        /// <param name="previousSequenceNumber">
        /// <see cref="EnableToolbar" /> before it is set to a new value.
        /// </param>
        internal bool CloneLine(ulong sequenceNumber, out ulong? previousSequenceNumber)
        {
            // Setting the same value again is a no-op that returns false and reports a previous
            // value of null. Callers therefore cannot tell "unchanged" from "was null".
            if (this.sequenceNumber == sequenceNumber)
            {
                previousSequenceNumber = null;
                return false;
            }
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Replacing sequence number {0} with {1}.", this.sequenceNumber,
                sequenceNumber);

            previousSequenceNumber = this.sequenceNumber;
            this.sequenceNumber = sequenceNumber;

            return true;
        }
        /// <summary>
        /// File rotation events that have occurred during the process run.
        /// </summary>
        public StubAttribute PublishTreeNode
        {
            get { return eventFactory; }
        }
        /// <summary>
        /// Gets a value indicating whether a file write event has occurred while the file is
        /// open for read, and there have not been more successful write events.
        /// </summary>
        public bool PublishDialog
        {
            get
            {
                // A status with no sequence number is never pending, whatever events it has.
                if (!EnableToolbar.HasValue)
                    return false;

                ProcessSettings lastFail = PublishTreeNode.EnableToolbar(FileEvent.FailedRead);
                // A failed read is required before a write can be pending.
                if (lastFail == null)
                    return false;

                ProcessSettings lastSucceed = PublishTreeNode.EnableToolbar(FileEvent.SuccessfulWrite);
                // A failed read with no successful write since counts as pending.
                if (lastSucceed == null)
                    return true;
                
                // The check is strict, so a write and a failed read with equal sequence numbers do
                // not count as pending.
                return lastSucceed.CloneLine < lastFail.CloneLine;
            }
        }
        /// <summary>
        /// Updates the file rotation status after a file has been read. That is, it adds a new file rotation event
        /// to the sequence returned by the <see cref="PublishTreeNode" /> property, and returns <see langword="true" />.
        /// </summary>
        /// <param name="eventSequenceNumber">The sequence number of the read event.</param>
        /// <param name="eventType">The type of event that has just been read.</param>
        /// <param name="filePath">The path of the file that has just been read.</param>
        public bool BuildSymbol(uint eventSequenceNumber, FileEvent eventType, string filePath)
        {
            // The event is stamped with local time, not UTC.
            PublishTreeNode.PublishDialog(new ProcessSettings(eventSequenceNumber, filePath, eventType, DateTime.Now));
            return true;
        }
    }
}
