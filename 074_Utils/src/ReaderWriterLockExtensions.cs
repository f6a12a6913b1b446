/*
 * Wraps the read and write locks of ReaderWriterLockSlim in disposable tokens so that a using
 * block releases the lock. Each extension method enters the lock inside the token's constructor,
 * blocking until it is granted. Disposing exits the lock once; the token then clears its
 * reference, so later Dispose calls do nothing.
 */
using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class ReaderWriterLockExtensions
    {
        /// <summary> Acquire a read lock on ReaderWriterLockSlim. </summary>
        public static IDisposable ReadLock(
            this ReaderWriterLockSlim readerWriterLock)
        {
            return new ReadLockToken( readerWriterLock );
        }

        /// <summary> Acquire a read lock on ReaderWriterLockSlim. </summary>
        public static IDisposable ReadLock(
            this ReaderWriterLockSlim readerWriterLock, string _)
        {
            return new ReadLockToken( readerWriterLock );
        }

        /// <summary> Acquire a write lock on ReaderWriterLockSlim. </summary>
        public static IDisposable WriteLock(
            this ReaderWriterLockSlim readerWriterLock)
        {
            return new WriteLockToken( readerWriterLock );
        }

        /// <summary> Acquire a write lock on ReaderWriterLockSlim. </summary>
        public static IDisposable WriteLock(
            this ReaderWriterLockSlim readerWriterLock, string _)
        {
            return new WriteLockToken( readerWriterLock );
        }

        private sealed class ReadLockToken : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;

            public ReadLockToken( ReaderWriterLockSlim readerWriterLock )
            {
                this.lockSlim = readerWriterLock;
                // The reference is stored before entering, so the lock is held as soon as the
                // constructor returns.
                readerWriterLock.EnterReadLock();
            }

            /// <summary>
            /// ReaderWriterLockSlim has thread affinity, so the token must be disposed on the
            /// thread that created it.
            /// </summary>
            public void Dispose()
            {
                if( lockSlim != null )
                {
                    lockSlim.ExitReadLock();
                    lockSlim = null;
                }
            }
        }

        private sealed class WriteLockToken : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;

            public WriteLockToken( ReaderWriterLockSlim readerWriterLock )
            {
                this.lockSlim = readerWriterLock;
                // Blocks until all readers and any writer have left.
                readerWriterLock.EnterWriteLock();
            }

            public void Dispose()
            {
                // Nulling the field makes repeated Dispose calls harmless instead of exiting the
                // lock twice.
                if( lockSlim != null )
                {
                    lockSlim.ExitWriteLock();
                    lockSlim = null;
                }
            }
        }
    }
}
