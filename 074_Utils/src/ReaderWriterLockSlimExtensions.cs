using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>Extension methods for ReaderWriterLockSlim.</summary>
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>Acquires a read lock.</summary>
        public static IDisposable ReadLock(this ReaderWriterLockSlim rwLock) {
            // The lock is entered in the token's constructor. Dispose the returned token, normally
            // with using, to exit it.
            return new ReadLockToken(rwLock);
        }

        /// <summary>Acquires a named read lock.</summary>
        public static IDisposable ReadLock(this ReaderWriterLockSlim rwLock, string name) {
            return new ReadLockToken(rwLock); // not much we can do here without ERWLS.TryEnterLock(string)
        }

        /// <summary>Acquires a write lock.</summary>
        public static IDisposable WriteLock(this ReaderWriterLockSlim rwLock) {
            return new WriteLockToken(rwLock);
        }

        /// <summary>Acquires a named write lock.</summary>
        public static IDisposable WriteLock(this ReaderWriterLockSlim rwLock, string name) {
            return new WriteLockToken(rwLock); // not much we can do here without ERWLS.TryEnterLock(string)
        }

        /// <summary>Releases the read lock when disposed.</summary>
        private sealed class ReadLockToken : IDisposable
        {
            /// <summary>The lock.</summary>
            private ReaderWriterLockSlim rwLock;

            /// <summary>Initializes a new instance of the <see cref="ReadLockToken"/> class.</summary>
            /// <param name="rwLock">The lock.</param>
            public ReadLockToken(ReaderWriterLockSlim rwLock) {
                this.rwLock = rwLock;
                // If entering throws, for example on recursive entry under the default
                // no-recursion policy, no token is returned and nothing will exit the lock.
                rwLock.EnterReadLock();
            }

            /// <summary>Performs tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
            public void Dispose() {
                // Clearing the field makes a second Dispose a no-op, so the lock is exited once
                // per token. ReaderWriterLockSlim requires the exit on the thread that entered.
                if (rwLock != null) {
                    rwLock.ExitReadLock();
                    rwLock = null;
                }
            }
        }

        /// <summary>Releases the write lock when disposed.</summary>
        private sealed class WriteLockToken : IDisposable
        {
            /// <summary>The lock.</summary>
            private ReaderWriterLockSlim rwLock;

            /// <summary>Initializes a new instance of the <see cref="WriteLockToken"/> class.</summary>
            /// <param name="rwLock">The lock.</param>
            public WriteLockToken(ReaderWriterLockSlim rwLock) {
                this.rwLock = rwLock;
                // Same pattern as the read token; while this thread holds the write lock, other
                // readers and writers block.
                rwLock.EnterWriteLock();
            }

            /// <summary>Performs tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
            public void Dispose() {
                if (rwLock != null) {
                    rwLock.ExitWriteLock();
                    rwLock = null;
                }
            }
        }
    }
}
