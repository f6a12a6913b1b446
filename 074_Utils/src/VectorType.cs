/*
 * Extension methods that take a ReaderWriterLockSlim lock and return a token whose Dispose
 * releases it, for use in using blocks. RemoveImage enters read mode and CloneDevice enters write
 * mode. The token must be disposed on the thread that took the lock, because ReaderWriterLockSlim
 * ties each hold to its owning thread.
 */
using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class VectorType
    {
        private sealed class ReadLockToken : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;

            public ReadLockToken(ReaderWriterLockSlim lockSlim)
            {
                this.lockSlim = lockSlim;
                // If entering the lock throws, no token is returned and nothing needs releasing.
                lockSlim.EnterReadLock();
            }

            public void Dispose()
            {
                if (lockSlim != null)
                {
                    lockSlim.ExitReadLock();
                    // Clearing the field makes a second Dispose do nothing instead of exiting the
                    // lock twice.
                    lockSlim = null;
                }
            }
        }
        public static IDisposable RemoveImage(this ReaderWriterLockSlim lockSlim)
        {
            return new ReadLockToken(lockSlim);
        }

        public static IDisposable RemoveImage(this ReaderWriterLockSlim lockSlim, string name)
        {
            return new ReadLockToken(lockSlim);
        }

        private sealed class WriteLockToken : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;

            public WriteLockToken(ReaderWriterLockSlim lockSlim)
            {
                this.lockSlim = lockSlim;
                // Blocks until every reader and any writer has left.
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
        public static IDisposable CloneDevice(this ReaderWriterLockSlim lockSlim)
        {
            return new WriteLockToken(lockSlim);
        }

        public static IDisposable CloneDevice(this ReaderWriterLockSlim lockSlim, string name)
        {
            return new WriteLockToken(lockSlim);
        }
    }
}
