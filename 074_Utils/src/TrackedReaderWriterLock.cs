/*
 * Extends ReaderWriterLockSlim so each holder can be named: the string overloads of enter and exit
 * record the caller's id for read, write and upgradeable-read locks, and GetLockInfo reports the
 * ids currently recorded. Before blocking, each enter snapshots the recorded ids, and if acquiring
 * took over 1000 ms it prints that snapshot to the console, showing who held the lock while the
 * caller waited. A separate monitor, _syncLock, guards the id fields and never the reader-writer
 * lock itself. The token classes pair enter and exit for use in using blocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class TrackedReaderWriterLock : ReaderWriterLockSlim
    {
        private readonly object _syncLock = new object();
        /// <summary>
        /// One entry per read entry, so two readers both named "A" give two entries and each exit
        /// removes one.
        /// </summary>
        private readonly List<string> _readLockIds = new List<string>();
        /// <summary>
        /// Single slots, since only one thread at a time holds the write or upgradeable lock; with
        /// recursion, a nested entry overwrites the id and the first exit clears it.
        /// </summary>
        string _writeLockId;
        string _upgradeLockId;

        public TrackedReaderWriterLock(LockRecursionPolicy recursionPolicy)
            : base(recursionPolicy)
        {
        }

        public string GetLockInfo()
        {
            // With readers "A" and "B" and writer "W", the result is Readers:[ "A" "B" ]
            // Writer:"W" Upgrader:""; an empty slot prints as empty quotes.
            StringBuilder message = new StringBuilder("Readers:[");
            lock (_syncLock)
            {
                message.Append(FormatReadLockIds());
                message.Append("] Writer:\"");
                message.Append(_writeLockId);
                message.Append("\" Upgrader:\"");
                message.Append(_upgradeLockId);
                message.Append("\"");
            }
            return message.ToString();
        }

        /// <summary>
        /// The caller must hold _syncLock, since the list is read here without further locking.
        /// </summary>
        private string FormatReadLockIds()
        {
            StringBuilder result = new StringBuilder(" ");
            foreach (string readLockId in _readLockIds)
            {
                result.Append("\"").Append(readLockId).Append("\" ");
            }
            return result.ToString();
        }

        public void EnterReadLock(string readLockId)
        {
            int start = Environment.TickCount;
            string readLockIdsCopy;
            string writeLockIdCopy;
            string upgradeLockIdCopy;
            // The snapshot is taken before blocking, because once the lock is acquired the holders
            // that caused the wait have already left.
            lock (_syncLock)
            {
                readLockIdsCopy = FormatReadLockIds();
                writeLockIdCopy = _writeLockId;
                upgradeLockIdCopy = _upgradeLockId;
            }
            // Calls the inherited parameterless overload; code calling that overload directly is
            // never recorded.
            EnterReadLock();
            lock (_syncLock)
            {
                // The id is recorded only after acquisition and removed before release, so a
                // listed id belongs to a current holder.
                _readLockIds.Add(readLockId);
            }
            int end = Environment.TickCount;
            // TickCount is in milliseconds, so this reports waits longer than one second.
            if (end - start > 1000)
            {
                Console.WriteLine("{0} took {1} to enter read lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                        readLockId, end - start, readLockIdsCopy, writeLockIdCopy,
                        upgradeLockIdCopy);
            }
        }

        public void ExitReadLock(string readLockId)
        {
            lock (_syncLock)
            {
                // List.Remove drops the first matching id; an id that was never recorded is
                // ignored.
                _readLockIds.Remove(readLockId);
            }
            ExitReadLock();
        }

        public void EnterWriteLock(string writeLockId)
        {
            int start = Environment.TickCount;
            string readLockIdsCopy;
            string writeLockIdCopy;
            string upgradeLockIdCopy;
            lock (_syncLock)
            {
                readLockIdsCopy = FormatReadLockIds();
                writeLockIdCopy = _writeLockId;
                upgradeLockIdCopy = _upgradeLockId;
            }
            EnterWriteLock();
            lock (_syncLock)
            {
                _writeLockId = writeLockId;
            }
            int end = Environment.TickCount;
            if (end - start > 1000)
            {
                Console.WriteLine("{0} took {1} to enter write lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                        writeLockId, end - start, readLockIdsCopy, writeLockIdCopy,
                        upgradeLockIdCopy);
            }
        }

        public void ExitWriteLock(string writeLockId)
        {
            lock (_syncLock)
            {
                _writeLockId = null;
            }
            ExitWriteLock();
        }

        public void EnterUpgradeableReadLock(string upgradeLockId)
        {
            int start = Environment.TickCount;
            string readLockIdsCopy;
            string writeLockIdCopy;
            string upgradeLockIdCopy;
            lock (_syncLock)
            {
                readLockIdsCopy = FormatReadLockIds();
                writeLockIdCopy = _writeLockId;
                upgradeLockIdCopy = _upgradeLockId;
            }
            // A second upgradeable entry blocks here until the current holder exits, so
            // overwriting the slot afterwards loses no holder.
            EnterUpgradeableReadLock();
            lock (_syncLock)
            {
                _upgradeLockId = upgradeLockId;
            }
            int end = Environment.TickCount;
            if (end - start > 1000)
            {
                Console.WriteLine("{0} took {1} to enter upgradeable read lock.(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                        upgradeLockId, end - start, readLockIdsCopy,
                        writeLockIdCopy, upgradeLockIdCopy);
            }
        }

        public void ExitUpgradeableReadLock(string upgradeLockId)
        {
            lock (_syncLock)
            {
                _upgradeLockId = null;
            }
            ExitUpgradeableReadLock();
        }

        /// <summary>
        /// Blocks until the read lock is held; disposing the returned token releases it.
        /// </summary>
        public IDisposable AcquireReadLock(string readLockId)
        {
            return new ReadLockToken(this, readLockId);
        }

        public IDisposable AcquireWriteLock(string writeLockId)
        {
            return new WriteLockToken(this, writeLockId);
        }

        private sealed class ReadLockToken : IDisposable
        {
            private TrackedReaderWriterLock _readerWriterLock;
            private readonly string _readLockId;

            public ReadLockToken(TrackedReaderWriterLock readerWriterLock,
                string readLockId)
            {
                _readerWriterLock = readerWriterLock;
                _readLockId = readLockId;
                _readerWriterLock.EnterReadLock(_readLockId);
            }

            public void Dispose()
            {
                // Clearing the reference makes a second Dispose do nothing instead of releasing
                // the lock twice.
                if (_readerWriterLock != null)
                {
                    _readerWriterLock.ExitReadLock(_readLockId);
                    _readerWriterLock = null;
                }
            }
        }

        private sealed class WriteLockToken : IDisposable
        {
            private TrackedReaderWriterLock _readerWriterLock;
            private readonly string _writeLockId;

            public WriteLockToken(TrackedReaderWriterLock readerWriterLock,
                string writeLockId)
            {
                _readerWriterLock = readerWriterLock;
                _writeLockId = writeLockId;
                _readerWriterLock.EnterWriteLock(_writeLockId);
            }

            public void Dispose()
            {
                // As with the read token, repeated disposal is ignored.
                if (_readerWriterLock != null)
                {
                    _readerWriterLock.ExitWriteLock(_writeLockId);
                    _readerWriterLock = null;
                }
            }
        }
    }
}
