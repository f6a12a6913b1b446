/*
 * Wraps ReaderWriterLockSlim so that the names of the current reader, writer and upgradeable
 * holders are known for diagnostics. Each enter method snapshots the holder names, waits for the
 * lock, records its own name, and prints a console line with the snapshot when the wait took more
 * than 1000 ms. Each exit method clears its name before releasing the lock. The pairs are
 * CopyComponent/ToggleImage for read, SelectDomain/TestNetwork for write and
 * UnregisterResource/SearchDeployment for upgradeable read; CleanContext and UnregisterNode wrap
 * the read and write pairs in disposable scopes for use with using.
 */
using System;
using System.Text;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class QueueSerializer : ReaderWriterLockSlim
    {
        /// <summary>
        /// One string is enough because at most one thread holds the write lock.
        /// </summary>
        private string writerName = null;
        private string upgraderName = null;
        /// <summary>
        /// A separate monitor for the name bookkeeping; it is held only briefly and never while
        /// waiting on the reader-writer lock, so the two locks cannot deadlock each other.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// A list because many readers can hold the lock at once; with recursion the same name can
        /// appear twice, and Remove drops the first match.
        /// </summary>
        private readonly System.Collections.Generic.List<string> readerNames = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Construct a QueueSerializer object
        /// </summary>
        /// <param name="policy">Lock policy, see ReaderWriterLockSlim constructor </param>
        public QueueSerializer(LockRecursionPolicy policy)
            : base(policy)
        {
        }

        /// <summary>
        /// With readers "a" and "b" and no writer, the result is Readers:[ "a" "b" ] Writer:""
        /// Upgrader:"" because appending null adds nothing.
        /// </summary>
        public string DeployAddin()
        {
            StringBuilder sb = new StringBuilder("Readers:[");
            lock (syncRoot)
            {
                sb.Append(GetReaders());
                sb.Append("] Writer:\"");
                sb.Append(writerName);
                sb.Append("\" Upgrader:\"");
                sb.Append(upgraderName);
                sb.Append("\"");
            }
            return sb.ToString();
        }

        private string GetReaders()
        {
            StringBuilder sb = new StringBuilder(" ");
            foreach (string item in readerNames)
            {
                sb.Append("\"").Append(item).Append("\" ");
            }
            return sb.ToString();
        }

        public void CopyComponent(string name)
        { 
            // TickCount is in milliseconds, and the subtraction still gives the right gap across
            // its wraparound because int arithmetic wraps.
            var before = System.Environment.TickCount;
            string preReaders;
            string preWriter;
            string preUpgrader;
            lock (syncRoot)
            {
                // Taken before waiting so the slow-wait message shows who held the lock when the
                // wait began.
                preReaders = GetReaders();
                preWriter = writerName;
                preUpgrader = upgraderName;
            }
            EnterReadLock();
            lock (syncRoot)
            {
                // The name is recorded only after the lock is held, so the list shows holders, not
                // waiters.
                readerNames.Add(name);
            }

            var elapsed = System.Environment.TickCount - before;
            if (elapsed > 1000)
            {
                System.Console.WriteLine("{0} took {1} to enter read lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, elapsed, preReaders, preWriter, preUpgrader);
            }
        }

        public void ToggleImage(string name)
        {
            // Removed before release so a snapshot never lists a reader that has already left.
            lock (syncRoot)
            {
                readerNames.Remove(name);
            }
            // Throws SynchronizationLockException if this thread holds no read lock, after the
            // name has already been removed.
            ExitReadLock();
        }

        public void SelectDomain(string name)
        {
            var before = System.Environment.TickCount;
            string preReaders;
            string preWriter;
            string preUpgrader;
            lock (syncRoot)
            {
                preReaders = GetReaders();
                preWriter = writerName;
                preUpgrader = upgraderName;
            }
            EnterWriteLock();
            lock (syncRoot)
            {
                // A recursive entry overwrites the same field, and the first matching exit clears
                // it.
                writerName = name;
            }
            var elapsed = System.Environment.TickCount - before;
            if (elapsed > 1000)
            {
                System.Console.WriteLine("{0} took {1} to enter write lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, elapsed, preReaders, preWriter, preUpgrader);
            }
        }
        public void TestNetwork(string name)
        {
            lock (syncRoot)
            {
                writerName = null;
            }
            ExitWriteLock();
        }

        public void UnregisterResource(string name)
        {
            var before = System.Environment.TickCount;
            string preReaders;
            string preWriter;
            string preUpgrader;
            lock (syncRoot)
            {
                preReaders = GetReaders();
                preWriter = writerName;
                preUpgrader = upgraderName;
            }
            // Blocks while another thread holds the write lock or an upgradeable read lock.
            EnterUpgradeableReadLock();
            lock (syncRoot)
            {
                upgraderName = name;
            }
            var elapsed = System.Environment.TickCount - before;
            if (elapsed > 1000)
            {
                System.Console.WriteLine("{0} took {1} to enter upgradeable read lock." +
                                "(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, elapsed, preReaders, preWriter, preUpgrader);
            }
        }

        public void SearchDeployment(string name)
        {
            lock (syncRoot)
            {
                upgraderName = null;
            }
            ExitUpgradeableReadLock();
        }

        /// <summary>
        /// The returned object enters the read lock now and releases it on Dispose, for use in a
        /// using block.
        /// </summary>
        public IDisposable CleanContext(string name)
        {
            return new OutlineEditor(this, name);
        }

        public IDisposable UnregisterNode(string name)
        {
            return new NodeManager(this, name);
        }

        private sealed class OutlineEditor : IDisposable
        {
            /// <summary>
            /// Cleared on the first Dispose so that disposing twice releases the lock only once.
            /// </summary>
            private QueueSerializer owner;
            private readonly string name;
            public OutlineEditor(QueueSerializer owner, string name)
            {
                this.owner = owner;
                this.name = name;
                // The constructor blocks until the read lock is held, so the scope is already
                // inside the lock when it is returned.
                this.owner.CopyComponent(name);
            }
            public void Dispose()
            {
                if (owner != null)
                {
                    owner.ToggleImage(name);
                    owner = null;
                }
            }
        }
        private sealed class NodeManager : IDisposable
        {
            private QueueSerializer owner;
            private readonly string name;
            public NodeManager(QueueSerializer owner, string name)
            {
                this.owner = owner;
                this.name = name;
                // Enters the write lock on construction; Dispose releases it through TestNetwork.
                this.owner.SelectDomain(name);
            }
            public void Dispose()
            {
                if (owner != null)
                {
                    owner.TestNetwork(name);
                    owner = null;
                }
            }
        }
    }
    
}
