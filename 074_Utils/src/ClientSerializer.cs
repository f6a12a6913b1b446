/*
 * Wraps a ReaderWriterLockSlim so that each acquisition and release also records who holds it: a
 * list of reader names plus the current writer and upgradeable-reader names, all guarded by a
 * separate syncRoot monitor. Each acquire method takes a snapshot of that record, blocks on the
 * inherited lock, and then stores its own name. If the wait took over one second, it prints the
 * snapshot to the console. Each release method clears its entry before exiting the inherited lock,
 * and the two nested scope types pair an acquire in their constructor with the matching release in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    using System.Text;

    public class ClientSerializer : ReaderWriterLockSlim
    {
        /// <summary>
        /// Guards readers, writer and upgrader; it is held only briefly and never while blocking on
        /// the inherited lock, since a releasing thread needs it to clear its name before it can
        /// exit.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// A name entered twice appears twice, and each read release removes one occurrence.
        /// </summary>
        private readonly List<string> readers = new List<string>();
        private string writer;
        private string upgrader;
        public ClientSerializer(LockRecursionPolicy recursionPolicy)
            : base(recursionPolicy)
        {
        }

        public string CleanFunction()
        {
            // Produces text such as Readers:[ "a" "b" ] Writer:"w" Upgrader:"" where a null writer
            // or upgrader adds nothing between its quotes.
            var builder = new StringBuilder("Readers:[");
            lock (syncRoot)
            {
                builder.Append(JoinReaders());
                builder.Append("] Writer:\"");
                builder.Append(writer);
                builder.Append("\" Upgrader:\"");
                builder.Append(upgrader);
                builder.Append("\"");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Join all readers to the list as a space-separated string
        /// </summary>
        /// <returns>the readers as a space-separated string</returns>
        private string JoinReaders()
        {
            // The result starts with a space and each name is quoted and followed by a space, so
            // readers a and b give ' "a" "b" ' and no readers give one space; every caller in this
            // class holds syncRoot while it runs.
            var builder = new StringBuilder(" ");
            foreach (var reader in readers)
            {
                builder.Append("\"").Append(reader).Append("\" ");
            }
            return builder.ToString();
        }

        public void UpdateDirectory(string name)
        {
            int tickCount = Environment.TickCount;
            string currentReaders;
            string currentWriter;
            string currentUpgrader;
            int tickCount2;
            // The snapshot is taken before waiting, so a slow-entry message shows who held the
            // lock when the wait began.
            lock (syncRoot)
            {
                currentReaders = JoinReaders();
                currentWriter = writer;
                currentUpgrader = upgrader;
            }
            EnterReadLock();
            lock (syncRoot)
            {
                readers.Add(name);
            }
            tickCount2 = Environment.TickCount;
            // The difference stays correct across a TickCount wrap because int subtraction wraps
            // too; a start of 500 and an end of 2100 gives 1600 and prints the message.
            if (tickCount2 - tickCount > 1000)
            {
                Console.WriteLine("{0} took {1} to enter read lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, tickCount2 - tickCount, currentReaders, currentWriter, currentUpgrader);
            }
        }

        public void EnableDisk(string name)
        {
            // The name is removed before the read lock is released, so the list never shows a
            // thread that has already let go.
            lock (syncRoot)
            {
                readers.Remove(name);
            }
            ExitReadLock();
        }

        public void AddOutline(string name)
        {
            int tickCount = Environment.TickCount;
            string currentReaders;
            string currentWriter;
            string currentUpgrader;
            int tickCount2;
            lock (syncRoot)
            {
                currentReaders = JoinReaders();
                currentWriter = writer;
                currentUpgrader = upgrader;
            }
            EnterWriteLock();
            lock (syncRoot)
            {
                writer = name;
            }
            tickCount2 = Environment.TickCount;
            if (tickCount2 - tickCount > 1000)
            {
                Console.WriteLine("{0} took {1} to enter write lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, tickCount2 - tickCount, currentReaders, currentWriter, currentUpgrader);
            }
        }

        public void AddDockingPane(string name)
        {
            // Clearing before ExitWriteLock matters, because clearing afterwards could erase the
            // name of a writer that entered in between.
            lock (syncRoot)
            {
                writer = null;
            }
            ExitWriteLock();
        }

        public void UpdateTreeNode(string name)
        {
            int tickCount = Environment.TickCount;
            string currentReaders;
            string currentWriter;
            string currentUpgrader;
            int tickCount2;
            lock (syncRoot)
            {
                currentReaders = JoinReaders();
                currentWriter = writer;
                currentUpgrader = upgrader;
            }
            EnterUpgradeableReadLock();
            lock (syncRoot)
            {
                upgrader = name;
            }
            tickCount2 = Environment.TickCount;
            if (tickCount2 - tickCount > 1000)
            {
                Console.WriteLine("{0} took {1} to enter upgradeable read lock." + "(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")", name, tickCount2 - tickCount, currentReaders, currentWriter, currentUpgrader);
            }
        }

        public void GenerateMenuItem(string name)
        {
            lock (syncRoot)
            {
                upgrader = null;
            }
            ExitUpgradeableReadLock();
        }

        public IDisposable ClearContext(string name)
        {
            return new ReadLockScope(this, name);
        }

        public IDisposable OrderAspect(string name)
        {
            return new WriteLockScope(this, name);
        }

        private sealed class ReadLockScope : IDisposable
        {
            private ClientSerializer owner;
            private readonly string name;
            public ReadLockScope(ClientSerializer owner, string name)
            {
                this.owner = owner;
                this.name = name;
                this.owner.UpdateDirectory(this.name);
            }

            /// <summary>
            /// Releasing clears owner, so a second Dispose does nothing instead of exiting the lock
            /// twice.
            /// </summary>
            public void Dispose()
            {
                if (owner != null)
                {
                    owner.EnableDisk(name);
                    owner = null;
                }
            }
        }

        private sealed class WriteLockScope : IDisposable
        {
            private ClientSerializer owner;
            private readonly string name;
            public WriteLockScope(ClientSerializer owner, string name)
            {
                this.owner = owner;
                this.name = name;
                this.owner.AddOutline(this.name);
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    owner.AddDockingPane(name);
                    owner = null;
                }
            }
        }
    }
}
