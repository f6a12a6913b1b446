/*
 * Wraps ReaderWriterLockSlim with name bookkeeping for diagnosis. Each enter method snapshots who
 * holds the lock, waits, records the caller's name, and logs to the console when the wait took
 * over 1000 ms; each exit method clears the name and then releases. The pairs are
 * QuoteReference/UncheckMethod for read, GenerateDockingPane/DisableWindow for write and
 * ExitActivator/SortReference for upgradeable read. CleanAddin and AttachNode return scopes that
 * enter at creation and exit on Dispose, and PrintStub renders the current names.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;

    public class DockingPaneContextServerLayout : ReaderWriterLockSlim
    {
        /// <summary>
        /// Name given to the current write-lock holder, null when none.
        /// </summary>
        private string currentWriter;

        /// <summary>
        /// The lock admits one upgradeable reader at a time, so a single slot suffices here, as it
        /// does for the writer.
        /// </summary>
        private string currentUpgrader;

        /// <summary>
        /// Guards the three name fields only; it is held briefly and never across a wait on the
        /// read/write lock, so PrintStub does not block behind a waiting caller.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Names of read-lock holders; duplicates are allowed, and Remove drops the first match.
        /// </summary>
        private readonly List<string> currentReaders = new List<string>();

        public DockingPaneContextServerLayout(LockRecursionPolicy recursionPolicy) : base(recursionPolicy)
        {
        }

        public string PrintStub()
        {
            // With readers "a" and "b" and no writer or upgrader, the result is Readers:[ "a" "b"
            // ] Writer:"" Upgrader:"", a null name printing as empty.
            var stringBuilder = new StringBuilder("Readers:[");

            lock (this.syncRoot)
            {
                stringBuilder.Append(FormatReaders());
                stringBuilder.Append("] Writer:\"");
                stringBuilder.Append(this.currentWriter);
                stringBuilder.Append("\" Upgrader:\"");
                stringBuilder.Append(this.currentUpgrader);
                stringBuilder.Append("\"");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Enumerates the list, so callers must hold syncRoot; with no readers it returns a single
        /// space.
        /// </summary>
        private string FormatReaders()
        {
            var builder = new StringBuilder(" ");
            foreach (var item in this.currentReaders)
            {
                builder.Append("\"").Append(item).Append("\" ");
            }

            return builder.ToString();
        }

        public void QuoteReference(string name)
        {
            var start = Environment.TickCount;
            string reader;
            string writer;
            string upgrader;

            // The snapshot is taken before waiting, so a slow-entry log shows who held the lock
            // when the wait began.
            lock (this.syncRoot)
            {
                reader = FormatReaders();
                writer = this.currentWriter;
                upgrader = this.currentUpgrader;
            }

            // The name is added only after the lock is obtained, so the list shows holders, not
            // waiters.
            EnterReadLock();
            lock (this.syncRoot)
            {
                this.currentReaders.Add(name);
            }

            var time = Environment.TickCount - start;
            // Wait time is in milliseconds from Environment.TickCount; e.g. a 1500 ms wait is
            // logged, a 900 ms one is not.
            if (time > 1000)
            {
                Console.WriteLine(
                    "{0} took {1} to enter read lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                    name,
                    time,
                    reader,
                    writer,
                    upgrader);
            }
        }

        /// <summary>
        /// Must run on the thread that entered the read lock, as ReaderWriterLockSlim throws
        /// SynchronizationLockException otherwise; the name is removed before the release.
        /// </summary>
        public void UncheckMethod(string name)
        {
            lock (this.syncRoot)
            {
                this.currentReaders.Remove(name);
            }

            ExitReadLock();
        }

        public void GenerateDockingPane(string name)
        {
            var start = Environment.TickCount;
            string reader;
            string writer;
            string upgrader;

            lock (this.syncRoot)
            {
                reader = FormatReaders();
                writer = this.currentWriter;
                upgrader = this.currentUpgrader;
            }

            // Blocks until no other thread holds the lock; the writer name is set only once the
            // lock is held.
            EnterWriteLock();
            lock (this.syncRoot)
            {
                this.currentWriter = name;
            }

            var time = Environment.TickCount - start;
            if (time > 1000)
            {
                Console.WriteLine(
                    "{0} took {1} to enter write lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                    name,
                    time,
                    reader,
                    writer,
                    upgrader);
            }
        }

        public void DisableWindow(string name)
        {
            lock (this.syncRoot)
            {
                this.currentWriter = null;
            }

            ExitWriteLock();
        }

        public void ExitActivator(string name)
        {
            var start = Environment.TickCount;
            string reader;
            string writer;
            string upgrader;

            lock (this.syncRoot)
            {
                reader = FormatReaders();
                writer = this.currentWriter;
                upgrader = this.currentUpgrader;
            }

            // Upgradeable read coexists with plain readers but excludes other upgraders and
            // writers.
            EnterUpgradeableReadLock();
            lock (this.syncRoot)
            {
                this.currentUpgrader = name;
            }

            var time = Environment.TickCount - start;
            if (time > 1000)
            {
                Console.WriteLine(
                    "{0} took {1} to enter upgradeable read lock.(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                    name,
                    time,
                    reader,
                    writer,
                    upgrader);
            }
        }

        public void SortReference(string name)
        {
            lock (this.syncRoot)
            {
                this.currentUpgrader = null;
            }

            ExitUpgradeableReadLock();
        }

        /// <summary>
        /// The read lock is entered in the scope's constructor, so this call blocks; wrap the
        /// result in using to release it.
        /// </summary>
        public IDisposable CleanAddin(string name)
        {
            return new ReadLockScope(this, name);
        }

        public IDisposable AttachNode(string name)
        {
            return new WriteLockScope(this, name);
        }

        /// <summary>
        /// Dispose nulls the owner, so a second Dispose releases nothing.
        /// </summary>
        private sealed class ReadLockScope : IDisposable
        {
            private DockingPaneContextServerLayout owner;

            private readonly string name;

            public ReadLockScope(
                DockingPaneContextServerLayout owner,
                string name)
            {
                this.owner = owner;
                this.name = name;
                this.owner.QuoteReference(this.name);
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    owner.UncheckMethod(name);
                    owner = null;
                }
            }
        }

        private sealed class WriteLockScope : IDisposable
        {
            private DockingPaneContextServerLayout owner;

            private readonly string name;

            public WriteLockScope(
                DockingPaneContextServerLayout owner,
                string name)
            {
                this.owner = owner;
                this.name = name;
                this.owner.GenerateDockingPane(this.name);
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    owner.DisableWindow(name);
                    owner = null;
                }
            }
        }
    }
}
