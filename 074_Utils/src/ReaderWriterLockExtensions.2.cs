/*
 * Extends ReaderWriterLockSlim with methods that enter a read or write lock at once and return a
 * token whose Dispose exits it, so the lock can be held for the span of a using block. The token
 * takes the lock in its constructor and releases it the first time it is disposed; later Dispose
 * calls do nothing.
 */
namespace PRIRORA.UtilsLib {

    using System;
    using System.Threading;

    public static class ReaderWriterLockExtensions {

        public static IDisposable ReadLock(this ReaderWriterLockSlim readerWriterLock) {
            return new ReadLockToken(readerWriterLock);
        }

        public static IDisposable ReadLock(this ReaderWriterLockSlim readerWriterLock, string owner) {
            return new ReadLockToken(readerWriterLock);
        }

        public static IDisposable WriteLock(this ReaderWriterLockSlim readerWriterLock) {
            return new WriteLockToken(readerWriterLock);
        }

        public static IDisposable WriteLock(this ReaderWriterLockSlim readerWriterLock, string owner) {
            return new WriteLockToken(readerWriterLock);
        }

        #region Nested types
        private sealed class ReadLockToken : IDisposable {

            #region Fields

            private ReaderWriterLockSlim readerWriterLock;

            #endregion

            #region Constructors

            public ReadLockToken(ReaderWriterLockSlim readerWriterLock) {
                this.readerWriterLock = readerWriterLock;
                // If EnterReadLock throws, for example a LockRecursionException on a lock that
                // forbids recursion, no token is returned and there is nothing to exit.
                readerWriterLock.EnterReadLock();
            }
            #endregion

            #region Methods

            public void Dispose() {
                // Clearing the field turns a second Dispose into a no-op instead of a second
                // ExitReadLock, which would throw SynchronizationLockException.
                if (readerWriterLock != null) {
                    readerWriterLock.ExitReadLock();
                    readerWriterLock = null;
                }
            }
            #endregion
        }

        private sealed class WriteLockToken : IDisposable {

            #region Fields

            private ReaderWriterLockSlim readerWriterLock;

            #endregion

            #region Constructors

            public WriteLockToken(ReaderWriterLockSlim readerWriterLock) {
                this.readerWriterLock = readerWriterLock;
                // ReaderWriterLockSlim ties a held lock to the thread that entered it, so this
                // token must be disposed on the thread that created it.
                readerWriterLock.EnterWriteLock();
            }
            #endregion

            #region Methods

            public void Dispose() {
                if (readerWriterLock != null) {
                    readerWriterLock.ExitWriteLock();
                    readerWriterLock = null;
                }
            }
            #endregion
        }
        #endregion
    }

}
