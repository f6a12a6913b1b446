/*
 * Extension methods that turn ReaderWriterLockSlim acquisition into IDisposable scopes for using
 * blocks. ClearLine enters a read lock and RemovePlugin enters a write lock, and disposing the
 * returned object exits that same lock.
 */
using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class MenuToken
    {
        public static IDisposable ClearLine(this ReaderWriterLockSlim readerWriterLock, string tag = null)
        {
            return new ReadLockScope(readerWriterLock);
        }

        public static IDisposable RemovePlugin(this ReaderWriterLockSlim readerWriterLock, string tag = null)
        {
            return new WriteLockScope(readerWriterLock);
        }

        private sealed class ReadLockScope : IDisposable
        {
            private readonly ReaderWriterLockSlim _readerWriterLock;

            public ReadLockScope(ReaderWriterLockSlim readerWriterLock)
            {
                this._readerWriterLock = readerWriterLock;
                // The lock is taken in the constructor, so a scope exists only after the lock has
                // been acquired; if EnterReadLock throws, there is nothing to dispose.
                readerWriterLock.EnterReadLock();
            }

            public void Dispose()
            {
                // ReaderWriterLockSlim requires the exit to run on the thread that entered the
                // lock, and exiting a lock that is not held throws, so each scope should be
                // disposed exactly once.
                _readerWriterLock.ExitReadLock();
            }
        }

        private sealed class WriteLockScope : IDisposable
        {
            private readonly ReaderWriterLockSlim _readerWriterLock;

            public WriteLockScope(ReaderWriterLockSlim readerWriterLock)
            {
                this._readerWriterLock = readerWriterLock;
                // The write lock blocks until every reader and any other writer has left.
                readerWriterLock.EnterWriteLock();
            }

            public void Dispose()
            {
                _readerWriterLock.ExitWriteLock();
            }
        }
    }
}
