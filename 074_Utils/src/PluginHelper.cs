/*
 * Provides extension methods that enter a read or write lock on a ReaderWriterLockSlim and return
 * an IDisposable that exits it, so a using block bounds the locked region. HideFunction yields a
 * ToolboxQueue holding a read lock, and ListTreeNode yields a FormContext holding a write lock.
 * Each lock is entered in the constructor, before the method returns.
 */
using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Usage:  using (myLockObject.HideFunction())
    ///         { //statements; }
    /// </summary>
    public static class PluginHelper
    {
        public static IDisposable HideFunction(this ReaderWriterLockSlim rwLockSlim)
        {
            return new ToolboxQueue(rwLockSlim);
        }

        public static IDisposable HideFunction(this ReaderWriterLockSlim rwLockSlim, string methodID)
        {
            return new ToolboxQueue(rwLockSlim);
        }

        public static IDisposable ListTreeNode(this ReaderWriterLockSlim rwLockSlim)
        {
            return new FormContext(rwLockSlim);
        }

        public static IDisposable ListTreeNode(this ReaderWriterLockSlim rwLockSlim, string methodID)
        {
            return new FormContext(rwLockSlim);
        }

        private sealed class ToolboxQueue : IDisposable
        {
            private ReaderWriterLockSlim _rwLockSlim;

            public ToolboxQueue(ReaderWriterLockSlim rwLockSlim)
            {
                _rwLockSlim = rwLockSlim;
                // Dispose must run on the thread that entered, since ReaderWriterLockSlim ties
                // lock ownership to threads.
                rwLockSlim.EnterReadLock();
            }

            public void Dispose()
            {
                // Clearing the field after the first exit makes a repeated Dispose do nothing
                // instead of exiting a lock no longer held.
                if (_rwLockSlim != null)
                {
                    _rwLockSlim.ExitReadLock();
                    _rwLockSlim = null;
                }
            }
        }

        private sealed class FormContext : IDisposable
        {
            private ReaderWriterLockSlim _rwLockSlim;

            public FormContext(ReaderWriterLockSlim rwLockSlim)
            {
                _rwLockSlim = rwLockSlim;
                rwLockSlim.EnterWriteLock();
            }

            public void Dispose()
            {
                // Same guard as the read-lock wrapper, so a second Dispose leaves the write lock
                // alone.
                if (_rwLockSlim != null)
                {
                    _rwLockSlim.ExitWriteLock();
                    _rwLockSlim = null;
                }
            }
        }
    }
}
