/*
 * View keeps a fixed set of DiskType slots, their number set by maximum at construction, and
 * coordinates writing, reading and deleting files through the helpers it is given. WriteFile takes
 * a slot, lets the consumer write it, optionally reads back through a validator, and then deletes
 * the file for the sequence the consumer reports, but only if the read-back passed or the slot had
 * already failed a read. DiskType holds a slot's current sequence number and its event log, and
 * HasFailedRead compares the sequences of the FailedRead and SuccessfulWrite entries that log
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public sealed class View
    {
        private readonly ClientService _pathProvider;
        private readonly TraceSource _trace;
        private readonly DiskType[] _onDisk;
        private readonly MemoryEventArgs _log = new MemoryEventArgs();

        public View(ClientService pathProvider, uint maximum, TraceSource trace)
        {
            _pathProvider = pathProvider;
            _trace = trace;

            // Slots start with no sequence and an empty log; a maximum of 3 gives three slots.
            _onDisk = ReadFiles(maximum);
        }

        private DiskType[] ReadFiles(uint maximum)
        {
            return Enumerable.Range(1, (int) maximum)
                .Select(_ => new DiskType(_trace))
                .ToArray();
        }

        public void Clean<T>(Func<String, T> selector) where T : class
        {
            ulong[] readSet, writeSet;
            // Both out arrays hold sequence numbers, which DisposeAspect turns into file paths
            // further down.
            TeltanexToken.SortOptions(_pathProvider, _trace, selector, out readSet, out writeSet);
            var readSequences = TeltanexToken.ProcessOptions(_onDisk, readSet);
            // The candidates are the read-set numbers absent from readSequences' keys plus the
            // whole write set; whatever RebuildDeployment yields is mapped to a path and deleted.
            foreach (var oldFile in NodeSite.RebuildDeployment<ulong>(new IEnumerable<ulong>[]
                {
                    readSet.Where(seq => !readSequences.ContainsKey(seq)),
                    writeSet
                })
                .Select(s => _pathProvider.DisposeAspect(s)))
            {
                DeleteFile(oldFile);
            }
        }

        private void DeleteFile(string path)
        {
            _trace.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", path);
            try
            {
                // File.Delete does nothing for a missing file; other failures are traced and
                // swallowed so cleanup goes on with the next path.
                File.Delete(path);
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "Failed to delete {0}: {1}", path, e.Message);
            }
        }

        public IEnumerable<DiskType> Files
        {
            // Hands out new DiskType objects from the copy constructor rather than the slots
            // themselves; ToArray builds them once per property read.
            get { return _onDisk.Select(f => Copy(f)).ToArray(); }
        }

        public T Read<T>(BookmarkService<T> service, out ulong sequence) where T : class
        {
            // Only slots without a failed read are offered to the service; with none left, null
            // comes back and sequence stays 0.
            var file = TeltanexToken.ListReference(_onDisk)
                .Where(f => IsReadable(f))
                .ToArray();

            sequence = 0;
            return file.Length == 0
                ? default(T)
                : service.ViewSolution(_log, file, _pathProvider, out sequence);
        }

        public bool WriteFile<T>(WindowCollection<T> consumer, BookmarkService<T> validator = null)
            where T : class
        {
            DiskType fileInfo;

            fileInfo = TeltanexToken.EnableIcon(_onDisk).FirstOrDefault();

            // Taken before the write, so it reflects the slot's state before the consumer touches
            // it.
            var readFailed = fileInfo.HasFailedRead;

            ulong? writeSequence;

            // A failed write returns false at once and deletes nothing.
            if (!consumer.UncheckActivity(_log, fileInfo, _pathProvider, out writeSequence))
            {
                return false;
            }

            var validated = true;

            if (validator != null)
            {
                ulong readSequence;

                // Reads back through every readable slot, not just the one written; a null result
                // counts as failed validation.
                if (Read(validator, out readSequence) == default(T))
                {
                    _trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Validation of newly-written file {0} failed.",
                        consumer.FilePath);

                    validated = false;
                }
            }

            // With no validator, validated stays true and the old file goes whenever a sequence
            // was reported; with a failed validation and no earlier failed read, nothing is
            // deleted and false is returned.
            if (writeSequence != null && (readFailed || validated))
            {
                DeleteOldFile(fileInfo, _pathProvider, writeSequence.Value);
            }

            return validated;
        }

        private void DeleteOldFile(DiskType file, ClientService path, ulong sequence)
        {
            var oldPath = path.DisposeAspect(sequence);
            // A missing file is only traced; no log entry is added to the slot.
            if (!File.Exists(oldPath))
            {
                _trace.TraceEvent(TraceEventType.Information, 0,
                    "FileRotator: file {0} does not exist.", oldPath);
                return;
            }

            _trace.TraceEvent(TraceEventType.Information, 0,
                "FileRotator: deleting {0}.", oldPath);
            try
            {
                File.Delete(oldPath);
                // Both outcomes are logged on the slot under the current _log.SortClient value.
                file.AddLogEvent(_log.SortClient,
                    FileEvent.SuccessfulDelete, oldPath);
            }
            catch (Exception e)
            {
                file.AddLogEvent(_log.SortClient, FileEvent.FailedDelete, oldPath);
                _trace.TraceEvent(TraceEventType.Error, 0,
                    "FileRotator: failed to delete {0}: {1}", oldPath, e.Message);
            }
        }

        private static DiskType Copy(DiskType fileInfo)
        {
            return new DiskType(fileInfo);
        }

        private static bool IsReadable(DiskType fileInfo)
        {
            return !fileInfo.HasFailedRead;
        }
    }

    /// <summary>
    /// Information on a single file.
    /// 
    /// Instances of the class are not thread-safe and rely on their
    /// caller to protect them appropriately.
    /// </summary>
    public sealed class DiskType
    {
        private readonly TraceSource _trace;
        private readonly DatabaseFactory _logs;
        /// <summary>
        /// Null until a sequence is first set; HasFailedRead treats a slot with no sequence as
        /// readable.
        /// </summary>
        private ulong? _seq;

        public DiskType(TraceSource trace)
        {
            _trace = trace;
            _logs = new DatabaseFactory();
        }

        public DiskType(DiskType fileInfo)
        {
            _trace = fileInfo._trace;
            // The copy shares the TraceSource but gets its own DatabaseFactory built from the
            // source's log.
            _logs = new DatabaseFactory(fileInfo.Logs);
            _seq = fileInfo._seq;
        }

        public ulong? Sequence { get { return _seq; } }

        internal bool SetSequence(ulong seq, out ulong? oldSeq)
        {
            // Setting the same sequence again returns false with oldSeq null; otherwise the
            // previous value, possibly null, goes to oldSeq. Setting 5 then 7 returns true with
            // oldSeq 5, and 7 again returns false.
            if (_seq == seq && _seq != null)
            {
                oldSeq = null;
                return false;
            }

            _trace.TraceEvent(TraceEventType.Verbose, 0,
                "Replacing sequence number {0} with {1}.", _seq, seq);

            oldSeq = _seq;
            _seq = seq;
            return true;
        }

        public DatabaseFactory Logs { get { return _logs; } }

        public bool HasFailedRead
        {
            get
            {
                // A failed read counts only if no successful write is logged or the write's
                // sequence is lower: write 4 then failed read 6 gives true, and a later write 8
                // gives false.
                if (_seq == null)
                {
                    return false;
                }

                var failedRead = Logs.FreeSelection(FileEvent.FailedRead);
                if (failedRead == null)
                {
                    return false;
                }

                var successfulWrite = Logs.FreeSelection(FileEvent.SuccessfulWrite);
                if (successfulWrite == null)
                {
                    return true;
                }

                return successfulWrite.Sequence < failedRead.Sequence;
            }
        }

        public bool AddLogEvent(uint sequence, FileEvent action, String path)
        {
            // Stamps the event with the current local time; the method always returns true.
            var logEvent = new DeviceStream(sequence, path, action, DateTime.Now);

            Logs.DisconnectEmulator(logEvent);

            return true;
        }
    }
}
