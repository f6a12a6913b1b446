/*
 * Extends ReaderWriterLockSlim with owner-tagged enter and exit methods that record who holds
 * read, write and upgradeable locks. Each enter prints a console line when it waited more than a
 * second. The recorded names live in fields guarded by a private monitor that is separate from the
 * lock itself, and DescribeState reads them. AcquireReadLock and AcquireWriteLock return tokens
 * that pair each enter with an exit under the same owner name.
 */
namespace PRIRORA.UtilsLib {

    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;

    public class TracingReaderWriterLock : ReaderWriterLockSlim {
        #region Fields

        private readonly object syncRoot = new object();

        /// <summary>
        /// Holds one entry per tagged read entry, so an owner that enters reading more than once
        /// appears more than once; ExitReadLock removes only the first match.
        /// </summary>
        private readonly List<string> readers = new List<string>();

        /// <summary>
        /// Only one writer name is kept; the owner-tagged exit clears it to null whatever owner is
        /// passed.
        /// </summary>
        private string writer;

        private string upgrader;

        #endregion

        #region Constructors

        /// <summary>
        /// The recursion policy is passed to the base lock; with SupportsRecursion, nested tagged
        /// read entries each add their own readers entry.
        /// </summary>
        public TracingReaderWriterLock(LockRecursionPolicy recursionPolicy)
            : base(recursionPolicy) {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Produces text such as Readers:[ "a" "b" ] Writer:"w" Upgrader:"", where a null name adds
        /// nothing between the quotes.
        /// </summary>
        public string DescribeState() {
            var myLock = new StringBuilder("Readers:[");
            lock (syncRoot) {
                myLock.Append(this.FormatReaders());
                myLock.Append("] Writer:\"");
                myLock.Append(writer);
                myLock.Append("\" Upgrader:\"");
                myLock.Append(upgrader);
                myLock.Append("\"");
            }
            return myLock.ToString();
        }

        private string FormatReaders() {
            // Callers must hold syncRoot because this enumerates the shared list; with no readers
            // it returns a single space.
            var readers = new StringBuilder(" ");
            foreach (var reader in this.readers)
                readers.Append("\"").Append(reader).Append("\" ");
            return readers.ToString();
        }

        public void EnterReadLock(string owner) {
            // TickCount counts milliseconds and wraps, but subtracting two int ticks still gives
            // the right elapsed time for waits shorter than about 24 days.
            var startTime = Environment.TickCount;
            string myLock, writer, upgrader;
            int endTime;
            // The holders are captured before the wait, so a slow-entry message shows who held the
            // lock when this owner began to wait.
            lock (this.syncRoot) {
                myLock = this.FormatReaders();
                writer = this.writer;
                upgrader = this.upgrader;
            }
            // The parameterless overload is the base method, which blocks; the owner is recorded
            // only after it returns, so a waiting thread never shows as a holder.
            this.EnterReadLock();
            lock (this.syncRoot) {
                this.readers.Add(owner);
            }
            endTime = Environment.TickCount;
            // Only waits longer than 1000 ms are printed, together with the elapsed milliseconds
            // and the snapshot taken before the wait.
            if (endTime - startTime > 1000) {
                Console.WriteLine(
                    "{0} took {1} to enter read lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                    owner,
                    endTime - startTime,
                    myLock,
                    writer,
                    upgrader);
            }
        }

        public void ExitReadLock(string owner) {
            lock (this.syncRoot) {
                // Removes one matching entry; a name that was never added leaves the list
                // unchanged.
                readers.Remove(owner);
            }
            this.ExitReadLock();
        }

        public void EnterWriteLock(string owner) {
            var startTime = Environment.TickCount;
            string myLock, writer, upgrader;
            int endTime;
            lock (this.syncRoot) {
                myLock = this.FormatReaders();
                writer = this.writer;
                upgrader = this.upgrader;
            }
            this.EnterWriteLock();
            lock (this.syncRoot) {
                // Replaces the recorded writer, which the previous writer's tagged exit cleared
                // before it released the lock.
                this.writer = owner;
            }
            endTime = Environment.TickCount;
            if (endTime - startTime > 1000) {
                Console.WriteLine(
                    "{0} took {1} to enter write lock. (Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                    owner,
                    endTime - startTime,
                    myLock,
                    writer,
                    upgrader);
            }
        }

        public void ExitWriteLock(string owner) {
            lock (this.syncRoot) {
                // The name is cleared before the base lock is released; in the other order a new
                // writer could record its name first and then have it erased.
                writer = null;
            }
            this.ExitWriteLock();
        }

        public void EnterUpgradeableReadLock(string owner) {
            var startTime = Environment.TickCount;
            string myLock, writer, upgrader;
            int endTime;
            lock (this.syncRoot) {
                myLock = this.FormatReaders();
                writer = this.writer;
                upgrader = this.upgrader;
            }
            this.EnterUpgradeableReadLock();
            lock (this.syncRoot) {
                // An owner that holds the upgradeable lock and then calls EnterWriteLock(owner) is
                // recorded as both upgrader and writer.
                this.upgrader = owner;
            }
            endTime = Environment.TickCount;
            if (endTime - startTime > 1000)
                Console.WriteLine(
                    "{0} took {1} to enter upgradeable read lock.(Readers:[{2}] Writer:\"{3}\", Upgrader:\"{4}\")",
                    owner,
                    endTime - startTime,
                    myLock,
                    writer,
                    upgrader);
        }

        public void ExitUpgradeableReadLock(string owner) {
            lock (this.syncRoot) {
                // Cleared before release for the same reason as writer: a new upgrader may record
                // itself as soon as the base lock is free.
                upgrader = null;
            }
            this.ExitUpgradeableReadLock();
        }

        public IDisposable AcquireReadLock(string owner) {
            // The token enters the read lock under owner at once and exits under the same name
            // when disposed.
            return new ReadLockToken(this, owner);
        }

        public IDisposable AcquireWriteLock(string owner) {
            return new WriteLockToken(this, owner);
        }

        /// <summary>
        /// Unlike the tokens in ReaderWriterLockExtensions, these call the owner-tagged methods, so
        /// a using block keeps the recorded names in step with the lock.
        /// </summary>
        private sealed class ReadLockToken : IDisposable {

            #region Fields

            private TracingReaderWriterLock owner;

            private readonly string name;

            #endregion

            #region Constructors

            public ReadLockToken(TracingReaderWriterLock owner, string name) {
                this.owner = owner;
                this.name = name;
                // Entering in the constructor means a token exists only once the lock is held; if
                // entering throws, no token is returned.
                this.owner.EnterReadLock(this.name);
            }

            #endregion

            #region Methods

            public void Dispose() {
                // Clearing owner makes a repeated Dispose do nothing instead of exiting the lock a
                // second time.
                if (owner != null) {
                    owner.ExitReadLock(this.name);
                    owner = null;
                }
            }

            #endregion
        }

        private sealed class WriteLockToken : IDisposable {

            #region Fields

            private TracingReaderWriterLock owner;

            private readonly string name;

            #endregion

            #region Constructors

            public WriteLockToken(TracingReaderWriterLock owner, string name) {
                this.owner = owner;
                this.name = name;
                // The write token follows the same pattern: the lock is taken in the constructor
                // and released on the first Dispose.
                this.owner.EnterWriteLock(this.name);
            }

            #endregion

            #region Methods

            public void Dispose() {
                if (owner != null) {
                    owner.ExitWriteLock(this.name);
                    owner = null;
                }
            }

            #endregion
        }

        #endregion
    }
}
