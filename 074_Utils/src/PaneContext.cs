using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Extension methods for using blocks around a ReaderWriterLockSlim. The lock is entered when
    /// the scope object is made and exited when it is disposed.
    /// </summary>
    public static class PaneContext
    {
        /// <summary>
        /// Enters a read-only lock which will be exited when this object
        /// is disposed.
        /// </summary>
        /// <param name="lockSlim">The ReaderWriterLock to enter.</param>
        /// <returns>A disposable object which will exit the lock.</returns>
        public static IDisposable RebuildDeployment(this ReaderWriterLockSlim lockSlim)
        {
            return new BookmarkManager(lockSlim);
        }

        /// <summary>
        /// Enters a read-only lock which will be exited when this object
        /// is disposed.
        /// </summary>
        /// <param name="lockSlim">The ReaderWriterLock to enter.</param>
        /// <param name="name">Not used.</param>
        /// <returns>A disposable object which will exit the lock.</returns>
        public static IDisposable RebuildDeployment(this ReaderWriterLockSlim lockSlim, string name)
        {
            return new BookmarkManager(lockSlim);
        }

        /// <summary>
        /// Enters a write lock which will be exited when this object
        /// is disposed.
        /// </summary>
        /// <param name="lockSlim">The ReaderWriterLock to enter.</param>
        /// <returns>A disposable object which will exit the lock.</returns>
        public static IDisposable DisposeAspect(this ReaderWriterLockSlim lockSlim)
        {
            return new DockingPaneService(lockSlim);
        }

        /// <summary>
        /// Enters a write lock which will be exited when this object
        /// is disposed.
        /// </summary>
        /// <param name="lockSlim">The ReaderWriterLock to enter.</param>
        /// <param name="name">Not used.</param>
        /// <returns>A disposable object which will exit the lock.</returns>
        public static IDisposable DisposeAspect(this ReaderWriterLockSlim lockSlim, string name)
        {
            return new DockingPaneService(lockSlim);
        }

        private sealed class BookmarkManager : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;
            /// <summary>
            /// The lock is entered in the constructor, so if entering throws, no scope object
            /// exists and nothing needs disposing.
            /// </summary>
            public BookmarkManager(ReaderWriterLockSlim lockSlim)
            {
                this.lockSlim = lockSlim;
                lockSlim.EnterReadLock();
            }
            /// <summary>
            /// Must be disposed on the thread that created it, since ReaderWriterLockSlim tracks
            /// which thread holds each lock.
            /// </summary>
            public void Dispose()
            {
                // Clearing the field makes a second Dispose do nothing, so the lock is exited only
                // once per scope.
                if (lockSlim != null)
                {
                    lockSlim.ExitReadLock();
                    lockSlim = null;
                }
            }
        }

        /// <summary>
        /// Same pattern as BookmarkManager, for the write lock.
        /// </summary>
        private sealed class DockingPaneService : IDisposable
        {
            private ReaderWriterLockSlim lockSlim;
            public DockingPaneService(ReaderWriterLockSlim lockSlim)
            {
                this.lockSlim = lockSlim;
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
