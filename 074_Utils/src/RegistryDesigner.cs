/*
 * Extension methods that enter a read or write lock on a ReaderWriterLockSlim and return a token
 * whose Dispose exits it, so a using block pairs entry and exit even when an exception is thrown.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Threading;

    public static class RegistryDesigner
    {
        /// <summary>
        /// Enters a read lock that is released when the returned object is disposed.
        /// </summary>
        public static IDisposable LoadCommand(this ReaderWriterLockSlim lockSlim)
        {
            return new ReadLockToken(lockSlim);
        }

        public static IDisposable LoadCommand(this ReaderWriterLockSlim lockSlim, string name)
        {
            return new ReadLockToken(lockSlim);
        }

        public static IDisposable CleanEditor(this ReaderWriterLockSlim lockSlim)
        {
            return new WriteLockToken(lockSlim);
        }

        public static IDisposable CleanEditor(this ReaderWriterLockSlim lockSlim, string name)
        {
            return new WriteLockToken(lockSlim);
        }

        private sealed class ReadLockToken : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;

            public ReadLockToken(ReaderWriterLockSlim lockSlim)
            {
                this.lockSlim = lockSlim;
                // Blocks until the lock is granted; Dispose must run on the same thread, as
                // ReaderWriterLockSlim tracks ownership per thread.
                lockSlim.EnterReadLock();
            }

            public void Dispose()
            {
                if (lockSlim != null)
                {
                    lockSlim.ExitReadLock();
                    // Clearing the field makes a repeated Dispose a no-op rather than a second
                    // exit, which would throw.
                    lockSlim = null;
                }
            }
        }

        private sealed class WriteLockToken : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;
            public WriteLockToken(ReaderWriterLockSlim lockSlim)
            {
                this.lockSlim = lockSlim;
                // Same pattern as ReadLockToken, for the exclusive write lock.
                lockSlim.EnterWriteLock();
            }

            public void Dispose()
            {
                if (lockSlim != null)
                {
                    lockSlim.ExitWriteLock();
                    lockSlim = null;
                }
            }
        }
    }
}
