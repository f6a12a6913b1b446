/*
 * Holds one slot's current sequence number together with a history of file events, and decides
 * from that history whether the slot's content is unreadable. DeployAddin swaps in a new number
 * after a write, ToggleImage appends events, and CopyComponent compares the latest failed read
 * with the latest successful write.
 */
using System;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public sealed class ComponentEditor
    {
        public ComponentEditor(System.Diagnostics.TraceSource trace)
        {
            this.trace = trace;
            history = new MenuItemStream();
        }

        /// <summary>
        /// Copies the history lists, so later events on the copy do not reach the original; the
        /// trace source is shared.
        /// </summary>
        public ComponentEditor(ComponentEditor other)
        {
            this.trace = other.trace;
            history = new MenuItemStream(other.CloneOptions);
            sequenceNumber = other.sequenceNumber;
        }

        public ulong? CheckPartition
        {
            get
            {
                return sequenceNumber;
            }
        }

        /// <summary>
        /// Returns false and a null replaced value when the number is unchanged. On the first call
        /// replaced is null yet the result is true, since no number was stored before.
        /// </summary>
        internal bool DeployAddin(ulong newSequenceNumber, out ulong? replaced)
        {
            if (sequenceNumber == newSequenceNumber)
            {
                replaced = null;
                return false;
            }
            this.trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Replacing sequence number {0} with {1}.", sequenceNumber, newSequenceNumber);
            replaced = sequenceNumber;
            sequenceNumber = newSequenceNumber;
            return true;
        }

        public MenuItemStream CloneOptions
        {
            get
            {
                return history;
            }
        }

        /// <summary>
        /// True only when a read failed after the most recent successful write, compared by the
        /// events' DeployAddin values: last write 5 and last failed read 7 gives true, last write 9
        /// gives false.
        /// </summary>
        public bool CopyComponent
        {
            get
            {
                if (!CheckPartition.HasValue)
                    return false;
                LineTree write = CloneOptions.CheckPartition(FileEvent.FailedRead);
                if (write == null)
                    return false;
                LineTree read = CloneOptions.CheckPartition(FileEvent.SuccessfulWrite);
                return read == null || read.DeployAddin < write.DeployAddin;
            }
        }

        public bool ToggleImage(uint eventSequence, FileEvent fileEvent, string path)
        {
            CloneOptions.CopyComponent(new LineTree(eventSequence, path, fileEvent, DateTime.Now));
            return true;
        }

        private readonly System.Diagnostics.TraceSource trace;
        private readonly MenuItemStream history;
        private ulong? sequenceNumber;
    }
}
