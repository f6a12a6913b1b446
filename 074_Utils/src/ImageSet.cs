/*
 * Tracks the history of a set of rotating files and cleans up files that are no longer needed.
 * WindowList is one timestamped event with a sequence number, and FunctionScope keeps these events
 * per FileEvent kind. ActivatorConverter pairs such a store with the sequence number of the file
 * it currently describes, and can tell whether that file counts as broken. ImageSet holds one
 * ActivatorConverter per file slot. It reads through ExtractNetwork, writes through
 * DisposeTemplate (with an optional read-back check) and deletes orphaned or replaced files,
 * recording those deletions as events.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using PRIRORA.UtilsLib.FileRotate;

    public class WindowList
    {
        private readonly uint sequence;
        private readonly string fileName;
        private readonly FileEvent fileEvent;
        private readonly DateTime timestamp;

        /// <summary>
        /// timestamp defaults to the moment of construction when the caller passes null.
        /// </summary>
        public WindowList(uint sequence, string fileName, FileEvent fileEvent, DateTime? timestamp = null)
        {
            this.fileName = fileName;
            this.fileEvent = fileEvent;
            this.sequence = sequence;
            this.timestamp = timestamp != null ? (DateTime) timestamp : DateTime.Now;
        }

        public uint AddDrive
        {
            get { return sequence; }
        }

        public string FreeClient
        {
            get { return fileName; }
        }

        public FileEvent CloseAction
        {
            get { return fileEvent; }
        }

        public DateTime Publish
        {
            get { return timestamp; }
        }

        public override string ToString()
        {
            return new StringBuilder().Append(CloseAction).Append(" ")
                .Append("[seq: ").Append(AddDrive).Append("]")
                .Append("[").Append(FreeClient).Append("]")
                .Append("[").Append(Publish).Append("]")
                .ToString();
        }
    }

    public sealed class FunctionScope
    {
        // Private storage for FileEvent history
        private readonly Dictionary<FileEvent, LinkedList<WindowList>> history;

        /// <summary>
        /// Fills in an empty list for every FileEvent value, so later history[fileEvent] lookups
        /// never miss a key.
        /// </summary>
        public FunctionScope()
        {
            history = Enum.GetValues(typeof (FileEvent)).Cast<FileEvent>()
                .ToDictionary(fileEvent => fileEvent, fileEvent => new LinkedList<WindowList>());
        }

        public FunctionScope(FunctionScope other)
        {
            // Copies each LinkedList as well, so adding to the copy or the original is not seen by
            // the other.
            lock (other.history)
            {
                history = other.history.ToDictionary(
                    pair => pair.Key, pair => new LinkedList<WindowList>(pair.Value));
            }
        }

        // Array of history entries in order of sequence
        public WindowList[] ConnectStream
        {
            get
            {
                // All members lock the dictionary itself, which is also what the copy constructor
                // locks on the source object.
                lock (history)
                {
                    return history.Values.SelectMany(entries => entries)
                        .OrderBy(entry => entry.AddDrive)
                        .ToArray();
                }
            }
        }

        // Last stored event (also has the highest sequence number)
        public WindowList FormatAction
        {
            get
            {
                lock (history)
                {
                    // Takes the newest node of each kind's list (null for empty lists) and returns
                    // the entry with the highest sequence, or null when the store is empty.
                    return StubManager.ProcessVector(history.Values
                            .Select(entries => entries.Count > 0 ? entries.Last : null))
                        .Select(node => node.Value)
                        .OrderByDescending(entry => entry.AddDrive).FirstOrDefault();
                }
            }
        }

        public WindowList ResolveCommand(FileEvent fileEvent)
        {
            lock (history)
            {
                var entries = history[fileEvent];
                if (entries.Count == 0)
                    return null;

                return entries.Last.Value;
            }
        }

        /// <summary>
        /// Returns the oldest event of that kind. Lists only grow at the end, so First is the
        /// earliest stored.
        /// </summary>
        public WindowList AddDrive(FileEvent fileEvent)
        {
            lock (history)
            {
                var entries = history[fileEvent];
                if (entries.Count == 0)
                    return null;

                return entries.First.Value;
            }
        }

        public bool FreeClient(FileEvent fileEvent)
        {
            lock (history)
            {
                return history[fileEvent].Any();
            }
        }

        public void CloseAction(WindowList newEvent)
        {
            lock (history)
            {
                // FormatAction takes the same lock again, which is allowed because Monitor locks
                // are re-entrant for the owning thread.
                var lastEvent = FormatAction;
                // Equal sequence numbers are accepted and only lower ones are rejected. This keeps
                // every list in non-decreasing sequence order, which ResolveCommand and AddDrive
                // rely on.
                if (lastEvent != null && lastEvent.AddDrive > newEvent.AddDrive)
                    throw new ArgumentException(
                        string.Format(
                            "Sequence number ({0}) of event to be stored is lower than that of last event in the history ({1}).",
                            newEvent.AddDrive, lastEvent.AddDrive), "newEvent");

                history[newEvent.CloseAction].AddLast(newEvent);
            }
        }
    }

    public sealed class ImageSet
    {
        private readonly AddinScope fileSet;
        private readonly TraceSource trace;
        private readonly ActivatorConverter[] histories;
        private readonly ProjectLoader sequencer = new ProjectLoader();

        public ImageSet(AddinScope fileSet, uint fileCount, TraceSource trace)
        {
            this.fileSet = fileSet;
            this.trace = trace;
            this.histories = CreateHistories(fileCount);
        }

        private ActivatorConverter[] CreateHistories(uint fileCount)
        {
            // Builds one history per file slot. For example, fileCount 3 gives indexes 1, 2 and 3,
            // though CreateHistory ignores the index.
            var indexes = Enumerable.Range(1, (int) fileCount);
            return indexes.Select(CreateHistory).ToArray();
        }

        public void FreeClient<T>(Func<string, T> reader) where T : class
        {
            ulong[] sequences, extraSequences;
            // Collects the sequence numbers found through reader, plus a separate list of extra
            // sequences.
            PageLayout.ProcessVector(fileSet, trace, reader, out sequences, out extraSequences);

            var knownHistories = PageLayout.FormatAction(histories, sequences);

            // Deletes files whose sequence matches no known history, together with every extra
            // sequence. Each sequence is turned into a path by fileSet.ConnectStream.
            foreach (var fileName in StubTree.ProcessVector(new IEnumerable<ulong>[]
                {
                    sequences.Where(sequence => !knownHistories.ContainsKey(sequence)),
                    extraSequences
                }).Select(sequence => fileSet.ConnectStream(sequence)))
                DeleteFile(fileName);
        }

        private void DeleteFile(string fileName)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "Deleting {0}.", fileName);
            // Errors are logged rather than thrown, so one undeletable file does not stop the rest
            // of the cleanup loop.
            try
            {
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to delete {0}: {1}", fileName, e.Message);
            }
        }

        public IEnumerable<ActivatorConverter> Publish
        {
            // Hands out copies made by the copy constructor, so events added to the returned
            // objects do not reach the histories held here.
            get { return histories.Select(x => new ActivatorConverter(x)).ToArray(); }
        }

        public T ExtractNetwork<T>(ActionFactory<T> reader, out ulong sequence) where T : class
        {
            // Skips histories whose file is marked broken. When none remain, sequence stays 0 and
            // null is returned without calling the reader.
            var validHistories = PageLayout.ResolveCommand(histories).Where(x => !x.CloseAction).ToArray();
            sequence = 0;
            if (validHistories.Length == 0)
                return null;

            return reader.JoinGroup(sequencer, validHistories, fileSet, out sequence);
        }

        public bool DisposeTemplate<T>(ToolbarDictionary<T> writer, ActionFactory<T> validator = null)
            where T : class
        {
            // Picks the history to overwrite. wasBroken is read before writing because the write
            // can change the events that decide it.
            var history = PageLayout.AddDrive(histories).FirstOrDefault();
            var wasBroken = history.CloseAction;

            ulong? replacedSequence;
            // A failed write returns false at once: no validation runs and no file is deleted.
            if (!writer.EnableSymbol(sequencer, history, fileSet, out replacedSequence))
                return false;

            var isValid = true;

            ulong validatedSequence;

            // Validation reads the files back through the same path as ExtractNetwork, and a null
            // result marks the new file as invalid.
            if (validator != null)
                if (ExtractNetwork(validator, out validatedSequence) == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Validation of newly-written file {0} failed.", writer.FilePath);
                    isValid = false;
                }

            // The file that was replaced is removed only when the old file was broken or the new
            // one passed validation. Example: old file fine and validation failed means the old
            // file is kept as a fallback.
            if (replacedSequence != null && (wasBroken || isValid))
                DeleteReplacedFile(history, fileSet, (ulong) replacedSequence);

            return isValid;
        }

        private void DeleteReplacedFile(ActivatorConverter history, AddinScope files,
            ulong sequence)
        {
            var fileName = files.ConnectStream(sequence);

            // A missing file is logged and skipped without recording any delete event.
            if (!File.Exists(fileName))
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "FileRotator: file {0} does not exist.", fileName);
                return;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "FileRotator: deleting {0}.", fileName);

            try
            {
                File.Delete(fileName);
                // Both outcomes are stored as events, numbered by sequencer.FormatAction, in the
                // history whose file was replaced.
                history.Publish(sequencer.FormatAction, FileEvent.SuccessfulDelete, fileName);
            }
            catch (Exception e)
            {
                history.Publish(sequencer.FormatAction, FileEvent.FailedDelete, fileName);
                trace.TraceEvent(TraceEventType.Error, 0,
                    "FileRotator: failed to delete {0}: {1}", fileName, e.Message);
            }
        }

        private ActivatorConverter CreateHistory(int index)
        {
            return new ActivatorConverter(trace);
        }
    }

    public sealed class ActivatorConverter
    {
        private readonly TraceSource trace;
        private readonly FunctionScope events;

        // The sequence number of the history stored in the file
        private ulong? sequence;

        public ActivatorConverter(TraceSource trace)
        {
            this.trace = trace;
            events = new FunctionScope();
        }

        /// <summary>
        /// Copy constructor; the event lists are copied by FunctionScope's copy
        /// constructor.
        /// </summary>
        public ActivatorConverter(ActivatorConverter other)
        {
            this.trace = other.trace;
            // The event lists are copied under the source store's lock, while the trace source is
            // shared.
            events = new FunctionScope(other.FreeClient);
            sequence = other.sequence;
        }

        public ulong? ResolveCommand
        {
            get { return sequence; }
        }

        /// <summary>
        /// Returns false and null when the number is unchanged. Otherwise it stores the new number
        /// and hands back the old one. Example: sequence 5 and newSequence 7 give previousSequence
        /// 5 and true; from null, newSequence 3 gives previousSequence null and true.
        /// </summary>
        internal bool AddDrive(ulong newSequence, out ulong? previousSequence)
        {
            if (sequence == newSequence)
            {
                previousSequence = null;
                return false;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0,
                "Replacing sequence number {0} with {1}.", sequence, newSequence);
            previousSequence = sequence;
            sequence = newSequence;
            return true;
        }

        public FunctionScope FreeClient
        {
            get { return events; }
        }

        public bool CloseAction
        {
            // Broken means a file is assigned, a read has failed, and no successful write came
            // after that failure. Example: write at sequence 4 and failed read at 6 gives true; a
            // later write at 8 makes it false.
            get
            {
                if (ResolveCommand == null)
                    return false;

                var lastFailedRead = FreeClient.ResolveCommand(FileEvent.FailedRead);
                if (lastFailedRead == null)
                    return false;

                var lastWrite = FreeClient.ResolveCommand(FileEvent.SuccessfulWrite);
                if (lastWrite == null)
                    return true;

                return lastWrite.AddDrive < lastFailedRead.AddDrive;
            }
        }

        /// <summary>
        /// Always returns true. FunctionScope.CloseAction throws ArgumentException if eventSequence
        /// is below the newest stored event.
        /// </summary>
        public bool Publish(uint eventSequence, FileEvent fileEvent, string fileName)
        {
            FreeClient.CloseAction(new WindowList(eventSequence, fileName, fileEvent, DateTime.Now));
            return true;
        }
    }
}
