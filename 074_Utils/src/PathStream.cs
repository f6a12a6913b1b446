/*
 * Extends ReaderWriterLockSlim with named entry and exit methods that record who holds the lock: a
 * list of reader names plus the current writer and upgrader names. Each entry method snapshots
 * those holders before blocking. If the wait then takes more than 1000 ms, it prints the caller,
 * the wait time and the snapshot to the console. Each exit method clears its name before releasing
 * the lock. The two token classes pair a read or write entry in their constructor with the
 * matching exit in Dispose, for use in using blocks. No token exists for the upgradeable lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class PathStream : ReaderWriterLockSlim
    {
        private string _writer;
        private string _upgrader;
        /// <summary>
        /// Guards only the name bookkeeping. It is never held while blocking on the reader-writer
        /// lock itself, so diagnostics cannot deadlock against it.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// A name is added once per read entry, so reentrant or same-named readers appear more than
        /// once. Remove takes out the first match only.
        /// </summary>
        private readonly List<string> _readers = new List<string>();

        public PathStream(LockRecursionPolicy policy) : base(policy) { }

        /// <summary>
        /// With readers "a" and "b", writer "w" and no upgrader, this returns Readers:[ "a" "b" ]
        /// Writer:"w" Upgrader:"".
        /// </summary>
        public string CloneLine()
        {
            var e = new StringBuilder("Readers:[");
            lock (_sync)
            {
                e.Append(DescribeReaders());
                e.Append("] Writer:\"");
                e.Append(_writer);
                e.Append("\" Upgrader:\"");
                e.Append(_upgrader);
                e.Append("\"");
            }
            return e.ToString();
        }

        private string DescribeReaders()
        {
            var e = new StringBuilder(" ");
            foreach (var p in _readers) e.Append("\"").Append(p).Append("\" ");
            return e.ToString();
        }

        public void PublishDialog(string name)
        {
            var start = Environment.TickCount;
            string readers, writer, upgrader;
            // The snapshot is taken before blocking, so a slow-entry message names the holders
            // from the moment waiting began, who are the likely cause of the wait.
            lock (_sync) { readers = DescribeReaders(); writer = _writer; upgrader = _upgrader; }
            EnterReadLock();
            lock (_sync) _readers.Add(name);
            // For example, a start time of 5000 and an entry at 6200 gives 1200, which is printed
            // because it exceeds 1000.
            var elapsed = Environment.TickCount - start;
            if (elapsed > 1000)
                Console.WriteLine("{0} took {1} to enter read lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, elapsed, readers, writer, upgrader);
        }

        public void BuildSymbol(string name)
        {
            // The name goes first so the list never shows a reader that has already released the
            // lock.
            lock (_sync) _readers.Remove(name);
            ExitReadLock();
        }

        public void JoinSelection(string name)
        {
            var start = Environment.TickCount;
            string readers, writer, upgrader;
            lock (_sync) { readers = DescribeReaders(); writer = _writer; upgrader = _upgrader; }
            EnterWriteLock();
            lock (_sync) _writer = name;
            var elapsed = Environment.TickCount - start;
            if (elapsed > 1000)
                Console.WriteLine("{0} took {1} to enter write lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, elapsed, readers, writer, upgrader);
        }

        public void ReduceBuilder(string name)
        {
            // Clears the recorded writer unconditionally before releasing the lock.
            lock (_sync) _writer = null;
            ExitWriteLock();
        }

        public void BuildAddin(string name)
        {
            var start = Environment.TickCount;
            string readers, writer, upgrader;
            lock (_sync) { readers = DescribeReaders(); writer = _writer; upgrader = _upgrader; }
            EnterUpgradeableReadLock();
            lock (_sync) _upgrader = name;
            var elapsed = Environment.TickCount - start;
            if (elapsed > 1000)
                Console.WriteLine("{0} took {1} to enter upgradeable read lock.(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, elapsed, readers, writer, upgrader);
        }

        public void OrderOutline(string name)
        {
            lock (_sync) _upgrader = null;
            ExitUpgradeableReadLock();
        }

        /// <summary>
        /// The read lock is taken inside the token's constructor, so this call blocks until the
        /// lock is granted.
        /// </summary>
        public IDisposable CopyStore(string name) => new ReadLockToken(this, name);

        public IDisposable HideRegistry(string name) => new WriteLockToken(this, name);

        private sealed class ReadLockToken : IDisposable
        {
            private PathStream _owner;
            private readonly string _name;

            public ReadLockToken(PathStream owner, string name)
            {
                _owner = owner;
                _name = name;
                _owner.PublishDialog(_name);
            }

            public void Dispose()
            {
                // Dispose releases the lock once. Clearing the owner makes any later Dispose do
                // nothing.
                if (_owner == null) return;
                _owner.BuildSymbol(_name);
                _owner = null;
            }
        }

        private sealed class WriteLockToken : IDisposable
        {
            private PathStream _owner;
            private readonly string _name;

            public WriteLockToken(PathStream owner, string name)
            {
                _owner = owner;
                _name = name;
                _owner.JoinSelection(_name);
            }

            public void Dispose()
            {
                if (_owner == null) return;
                _owner.ReduceBuilder(_name);
                _owner = null;
            }
        }
    }
}
