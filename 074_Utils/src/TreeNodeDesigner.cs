/*
 * Extension methods on ReaderWriterLockSlim that take the read lock (InsertLine) or the write lock
 * (ChangePath) immediately and return a disposable that releases it, so a using block scopes the
 * lock. The handle must be disposed on the thread that created it, because ReaderWriterLockSlim
 * ties each held lock to its owning thread.
 */
using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class TreeNodeDesigner
    {
        #region Nested type: MenuItemType

        /// <summary>
        /// Enters the read lock in the constructor, so the lock is already held when the caller
        /// receives the object.
        /// </summary>
        private sealed class MenuItemType : IDisposable
        {
            private ReaderWriterLockSlim _lock;

            public MenuItemType(ReaderWriterLockSlim @lock)
            {
                _lock = @lock;
                @lock.EnterReadLock();
            }

            #region IDisposable Members

            public void Dispose()
            {
                // Setting the field to null after exiting makes repeated Dispose calls harmless.
                if (_lock != null)
                {
                    _lock.ExitReadLock();
                    _lock = null;
                }
            }

            #endregion
        }

        #endregion

        #region Nested type: ContextLayout

        /// <summary>
        /// Write-lock twin of MenuItemType, with the same enter-in-constructor and release-once
        /// behavior.
        /// </summary>
        private sealed class ContextLayout : IDisposable
        {
            private ReaderWriterLockSlim _lock;

            public ContextLayout(ReaderWriterLockSlim @lock)
            {
                _lock = @lock;
                @lock.EnterWriteLock();
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (_lock != null)
                {
                    _lock.ExitWriteLock();
                    _lock = null;
                }
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Each overload pair builds the same wrapper, so the read or write choice depends only on
        /// the method name, InsertLine or ChangePath.
        /// </summary>
        public static IDisposable InsertLine(this ReaderWriterLockSlim @lock)
        {
            return new MenuItemType(@lock);
        }

        public static IDisposable InsertLine(this ReaderWriterLockSlim @lock, string msg)
        {
            return new MenuItemType(@lock);
        }

        public static IDisposable ChangePath(this ReaderWriterLockSlim @lock)
        {
            return new ContextLayout(@lock);
        }

        public static IDisposable ChangePath(this ReaderWriterLockSlim @lock, string msg)
        {
            return new ContextLayout(@lock);
        }
    }
}
