/*
 * Tracks one rotating-file slot as an optional sequence number plus a DirectoryStream log of
 * ServerSite events. BuildQueue appends an event stamped with the local time. ProcessToolbar
 * replaces the sequence number and traces the change. ViewTeltanex is derived from the number and
 * from the FailedRead and SuccessfulWrite entries returned by the log.
 */
using System.Diagnostics;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public sealed class FileEditor
    {
        public FileEditor(TraceSource traceSource)
        {
            this.traceSource = traceSource;
            this.eventsLog = new DirectoryStream();
        }

        /// <summary>
        /// Create a copy of the given file information.
        /// </summary>
        public FileEditor(FileEditor other)
        {
            this.traceSource = other.traceSource;
            // A new DirectoryStream object is built from the other editor's log, so the copy never
            // holds the same log reference.
            this.eventsLog = new DirectoryStream(other.EventsLog);
            this.CurrentSequenceNumber = other.CurrentSequenceNumber;
        }

        public ulong? CurrentSequenceNumber
        {
            get
            {
                return currentSequenceNumber;
            }

            private set
            {
                currentSequenceNumber = value;
            }
        }

        internal void ProcessToolbar(ulong? newSequenceNumber)
        {
            // A null number on either side is traced as "<unset>", so clearing the slot is also
            // logged.
            this.traceSource.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Replacing sequence number {0} with {1}.",
                CurrentSequenceNumber.HasValue ? CurrentSequenceNumber.Value.ToString() : "<unset>",
                newSequenceNumber.HasValue ? newSequenceNumber.Value.ToString() : "<unset>");

            CurrentSequenceNumber = newSequenceNumber;
        }

        public DirectoryStream EventsLog
        {
            get
            {
                return eventsLog;
            }
        }

        public bool ViewTeltanex
        {
            get
            {
                // ViewTeltanex is false whenever the number is null, which lets callers read
                // CurrentSequenceNumber.Value after a true result.
                if (CurrentSequenceNumber == null)
                {
                    return false;
                }

                if (EventsLog.CloneServer(FileEvent.FailedRead) == null)
                {
                    return false;
                }

                ServerSite lastWrite = EventsLog.CloneServer(FileEvent.SuccessfulWrite);
                if (lastWrite == null)
                {
                    return true;
                }

                // A successful write at 4 and a failed read at 7 gives true, while a write at 9
                // gives false; equal numbers also give false.
                return lastWrite.SequenceNumber < EventsLog.CloneServer(FileEvent.FailedRead).SequenceNumber;
            }
        }

        public bool BuildQueue(FileEvent fileEvent, string filePath)
        {
            EventsLog.ChangeToolbox(
                new ServerSite(filePath, fileEvent, System.DateTime.Now));
            // Always reports success.
            return true;
        }

        private readonly TraceSource traceSource;
        private ulong? currentSequenceNumber;
        private readonly DirectoryStream eventsLog;
    }
}
