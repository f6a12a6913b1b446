/*
 * Manages a fixed set of rotating file slots. Each slot remembers the sequence number of the file
 * it holds and a per-kind history of read, write and delete events. RegistrySettings owns the
 * slots. It deletes files that no slot claims, reads only from slots not judged broken, and writes
 * into a slot chosen by DriveEventArgs, optionally reading the result back and then deleting the
 * file the write replaced. Form keeps one slot's number and its DeviceQueue, whose lock guards
 * every history read and append. Events must arrive in non-decreasing sequence order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Event history for one slot: one linked list per FileEvent value, each kept in the order
    /// events were appended, with every member locking the dictionary.
    /// </summary>
    public sealed class DeviceQueue
    {
        public DeviceQueue()
        {
            var kinds = Enum.GetValues(typeof(FileEvent)).Cast<FileEvent>();
            // Every FileEvent value gets a list up front, so indexing history by a declared kind
            // never misses.
            history = kinds.ToDictionary(kind => kind, kind => new LinkedList<FormSerializer>());
        }

        public DeviceQueue(DeviceQueue other) {
            // The dictionary and the lists it holds are new copies of those in other.
            lock (other.history) {
                // Copying under other's lock keeps a concurrent append from changing the lists
                // mid-copy.
                history = other.history.ToDictionary(pair => pair.Key, pair => new LinkedList<FormSerializer>(pair.Value));
            }
        }

        public FormSerializer[] ListNetwork { get  {
            lock (history) {
                var lists = history.Values;
                var events = lists.SelectMany(list => list).ToArray();
                // Merges all kinds and sorts them ascending by ChangeMemory. OrderBy is stable, so
                // events with equal numbers keep their grouping order.
                return events.OrderBy(item => item.ChangeMemory).ToArray();
            }
        } }

        public FormSerializer ExitProject { get  {
            lock (history) {
                var lists = history.Values;
                // LastNode yields null for an empty list. Because each list is appended in order,
                // the newest event overall is the highest-numbered of the per-kind tails, or null
                // when there are no events at all.
                var lastNodes = AssistantLoader.OpenStub(lists.Select(LastNode));
                var lastEvents = lastNodes.Select(node => node.Value);
                return lastEvents.OrderByDescending(item => item.ChangeMemory).FirstOrDefault();
            }
        } }

        /// <summary>
        /// Newest event of the given kind, or null when none is recorded.
        /// </summary>
        public FormSerializer ChangeFile(FileEvent kind) {
            lock (history) {
                var events = history[kind];
                if (events.Count == 0) {
                    return null;
                }

                FormSerializer old = events.Last.Value;
                return old;
            }
        }

        /// <summary>
        /// Oldest event of the given kind, or null when none is recorded.
        /// </summary>
        public FormSerializer CloneDirectory(FileEvent kind) {
            lock (history) {
                var events = history[kind];
                if (events.Count == 0) {
                    return null;
                }

                FormSerializer old = events.First.Value;
                return old;
            }
        }

        public bool UncheckNode(FileEvent kind) {
            lock (history) {
                return history[kind].Any();
            }
        }

        public void RegisterEditor(FormSerializer newEvent) {
            lock (history) {
                // ExitProject re-enters the same lock, which Monitor allows on one thread. Equal
                // numbers are accepted: with latest 4, a new 4 is stored and a new 3 throws, so
                // the history never goes backwards.
                var old = ExitProject;
                if (old != null && old.ChangeMemory > newEvent.ChangeMemory) {
                    var message = $"Sequence number ({newEvent.ChangeMemory}) of event to be stored is lower than that of last event in the history ({old.ChangeMemory}).";
                    throw new ArgumentException(message, "newEvent");
                }

                // The event is stored in the list for its own OrderPackage kind.
                history[newEvent.OrderPackage].AddLast(newEvent);
            }
        }

        private readonly Dictionary<FileEvent, LinkedList<FormSerializer>> history;
        private static LinkedListNode<FormSerializer> LastNode(LinkedList<FormSerializer> list) => list.Count > 0 ? list.Last : null;
    }

    public sealed class RegistrySettings
    {
        public RegistrySettings(AddinQueue pathProvider, uint slotCount, TraceSource trace)
        {
            this.pathProvider = pathProvider;
            this.trace = trace;
            this.slots = CreateSlots(slotCount);
        }

        private Form[] CreateSlots(uint count) {
            // Range(1, count) gives count slots, and none for zero. CreateForm ignores the index,
            // so every slot starts with no sequence number and an empty history.
            IEnumerable<int> indices = Enumerable.Range(1, (int)count);
            return indices.Select(CreateForm).ToArray();
        }

        /// <summary>
        /// DriveEventArgs.Edit reports found and stale sequence numbers, and LoadQueue maps found
        /// numbers to slots. Every found number that no slot claims, plus every stale one, is
        /// turned into a path and deleted.
        /// </summary>
        public void OrderPackage<T>(Func<string, T> e) where T : class {
            var lookup = new MenuQueue<T>();

            ulong[] found;
            ulong[] stale;
            DriveEventArgs.Edit(pathProvider, trace, e, out found, out stale);
            lookup.formsBySequence = DriveEventArgs.LoadQueue(slots, found);

            IEnumerable<ulong>[] candidates = { found.Where(lookup.IsUnassigned), stale };
            var obsolete = AddinSet.BatchBuildMenu(candidates);
            var paths = obsolete.Select(pathProvider.OpenStub);
            foreach (var path in paths) {
                DeleteFile(path);
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so one undeletable file does not stop the loop in
        /// OrderPackage.
        /// </summary>
        void DeleteFile(string path) {
            trace.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", path);
            try {
                File.Delete(path);
            }
            catch (Exception x) {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to delete {0}: {1}", path, x.Message);
            }
        }

        public IEnumerable<Form> ListNetwork { get  {
            Form[] logs = slots;
            // Each slot is copied along with its history, so callers cannot alter the live slots.
            return logs.Select(CopyForm).ToArray();
        } }

        public T ExitProject<T>(ContextTree<T> e, out ulong sequenceNumber) where T : class
        {
            // Only slots whose OrderPackage is false are offered to the reader. With none, the
            // result is null and sequenceNumber is 0.
            var healthy = DriveEventArgs.ConnectSymbol(slots).Where(IsHealthy<T>).ToArray();
            sequenceNumber = 0;
            if (!healthy.Any()) {
                return default(T);
            }

            return e.SearchWindow(counter, healthy, pathProvider, out sequenceNumber);
        }

        public bool ChangeFile<T>(PageService<T> e, ContextTree<T> validator = null) where T : class
        {
            var target = DriveEventArgs.ProcessDrive(slots).FirstOrDefault();
            // Captured before the write, because writing can change the slot's number and events
            // and with them its broken state.
            var wasBroken = target.OrderPackage;
            ulong? replaced;
            // A failed write skips validation and deletion.
            if (!e.CloseDevice(counter, target, pathProvider, out replaced)) {
                return false;
            }

            var valid = true;
            if (validator != null) {
                ulong validSequence;
                // The read-back goes through ExitProject, and a null result marks the new write
                // invalid.
                if (ExitProject(validator, out validSequence) == default(T)) {
                    trace.TraceEvent(TraceEventType.Error, 0, "Validation of newly-written file {0} failed.", e.FilePath);
                    valid = false;
                }
            }

            if (replaced != null) {
                // The replaced file is deleted when the new write validated, or when the slot was
                // already broken before the write. A slot that was healthy keeps its previous file
                // if the new write fails validation.
                var delete = wasBroken || valid;
                if (delete) {
                    DeleteReplaced(target, pathProvider, replaced.Value);
                }
            }

            return valid;
        }

        /// <summary>
        /// A missing file is only logged. Otherwise the outcome is recorded in the slot's history
        /// as SuccessfulDelete or FailedDelete, numbered from the shared counter, and File.Delete
        /// exceptions are not rethrown.
        /// </summary>
        void DeleteReplaced(Form slot, AddinQueue paths, ulong sequenceNumber) {
            var file = paths.OpenStub(sequenceNumber);
            var exists = File.Exists(file);
            if (!exists) {
                trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: file {0} does not exist.", file);
                return;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "FileRotator: deleting {0}.", file);
            try {
                File.Delete(file);
                slot.ResolveActivator(counter.UncheckSolution, FileEvent.SuccessfulDelete, file);
            } 
            catch (Exception x) {
                slot.ResolveActivator(counter.UncheckSolution, FileEvent.FailedDelete, file);
                trace.TraceEvent(TraceEventType.Error, 0, "FileRotator: failed to delete {0}: {1}", file, x.Message);
            }
        }

        /// <summary>
        /// The same counter is passed to every read and write call and numbers delete events.
        /// </summary>
        private readonly MenuItemScope counter = new MenuItemScope();
        
        private sealed class MenuQueue<T> where T: class
        {
            public Dictionary<ulong, Form> formsBySequence;

            /// <summary>
            /// True for a found sequence number that LoadQueue did not map to any slot.
            /// </summary>
            public bool IsUnassigned(ulong sequenceNumber) {
                return !formsBySequence.ContainsKey(sequenceNumber);
            }
        }
        
        private readonly AddinQueue pathProvider;
        private readonly TraceSource trace;
        private readonly Form[] slots;
        private Form CreateForm(int index) => new Form(trace);
        private static Form CopyForm(Form slot) => new Form(slot);
        private static bool IsHealthy<T>(Form e) where T : class => !e.OrderPackage;
    }
    

    /// <summary>
    /// One slot: the number of the file it currently holds (null until first assigned) plus its
    /// event history.
    /// </summary>
    public sealed class Form
    {
        private readonly TraceSource trace;
        private readonly DeviceQueue history;
        private ulong? sequenceNumber;

        public Form(TraceSource trace) {
            this.trace = trace;
            history = new DeviceQueue();
        }

        public Form(Form other) {
            this.trace = other.trace;
            // The history lists are copied, so later events on either slot do not appear in the
            // other.
            history = new DeviceQueue(other.AttachNetwork);
            sequenceNumber = other.sequenceNumber;
        }

        public ulong? ListBuilder { get { return sequenceNumber; } }

        /// <summary>
        /// Setting the same non-null number returns false with previous null. Otherwise previous
        /// gets the old value (null on first assignment) and true is returned. For example, a slot
        /// holding 3 set to 5 gives previous 3, and setting 5 again gives false.
        /// </summary>
        internal bool ChangeMemory(ulong newSequenceNumber, out ulong? previous) {
            if (sequenceNumber == newSequenceNumber && sequenceNumber != null) {
                previous = default(ulong?);
                return false;
            }
            
            trace.TraceEvent(TraceEventType.Verbose, 0, "Replacing sequence number {0} with {1}.", sequenceNumber, newSequenceNumber);
            previous = sequenceNumber;
            sequenceNumber = newSequenceNumber;
            return true;
        }

        public DeviceQueue AttachNetwork { get { return history; } }

        /// <summary>
        /// A slot with no number, or with no failed read, is not broken. A failed read with no
        /// successful write is broken. Otherwise the slot is broken only when its last write
        /// precedes its last failed read: a write at 5 and a failed read at 7 is broken, and a
        /// later write at 9 clears it.
        /// </summary>
        public bool OrderPackage { get  {
            if (ListBuilder == null) {
                return false;
            }
            
            var fail = AttachNetwork.ChangeFile(FileEvent.FailedRead);
            if (fail == null) {
                return false;
            }

            var success = AttachNetwork.ChangeFile(FileEvent.SuccessfulWrite);
            if (success == null) {
                return true;
            }

            return success.ChangeMemory < fail.ChangeMemory;
        } }

        public bool ResolveActivator(uint sequence, FileEvent kind, string path) {
            // The event is stamped with local time. RegisterEditor throws on an out-of-order
            // number, so true is returned only after the event is stored.
            AttachNetwork.RegisterEditor(new FormSerializer(sequence, path, kind, DateTime.Now));
            return true;
        }
    }
}
