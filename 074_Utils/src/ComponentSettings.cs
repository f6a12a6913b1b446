/*
 * Provides `using`-friendly reader/writer locking on a `ReaderWriterLockSlim`. The `ProcessVector`
 * overloads take a read lock, and the `ConnectStream` overloads take a write lock. Each returns a
 * small object that has already entered the lock and exits it when disposed. Disposal must happen
 * on the thread that entered the lock, because `ReaderWriterLockSlim` tracks ownership per thread.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Threading;

    public static class ComponentSettings
    {
        public static IDisposable ProcessVector(this ReaderWriterLockSlim readerWriterLock)
        {
            // The lock is entered inside the constructor, so this call blocks until read access is
            // granted and returns only once the caller holds the lock.
            return new ReadLock(readerWriterLock);
        }

        public static IDisposable ProcessVector(this ReaderWriterLockSlim readerWriterLock, string description)
        {
            return new ReadLock(readerWriterLock);
        }

        public static IDisposable ConnectStream(this ReaderWriterLockSlim readerWriterLock)
        {
            return new WriteLock(readerWriterLock);
        }

        public static IDisposable ConnectStream(this ReaderWriterLockSlim readerWriterLock, string description)
        {
            return new WriteLock(readerWriterLock);
        }

        private sealed class ReadLock : IDisposable
        {
            private ReaderWriterLockSlim readerWriterLock;

            public ReadLock(ReaderWriterLockSlim readerWriterLock)
            {
                this.readerWriterLock = readerWriterLock;
                // If entering throws (for example on disallowed recursion), the constructor fails
                // and no object is returned, so there is nothing to dispose.
                readerWriterLock.EnterReadLock();
            }

            public void Dispose()
            {
                if (readerWriterLock != null)
                {
                    readerWriterLock.ExitReadLock();
                    // Clearing the field makes `Dispose` idempotent: a second call skips
                    // `ExitReadLock`, which would otherwise throw because this object no longer
                    // holds a read lock.
                    readerWriterLock = null;
                }
            }
        }

        private sealed class WriteLock : IDisposable
        {
            private ReaderWriterLockSlim readerWriterLock;

            public WriteLock(ReaderWriterLockSlim readerWriterLock)
            {
                this.readerWriterLock = readerWriterLock;
                // Blocks until all readers and any other writer have released the lock.
                readerWriterLock.EnterWriteLock();
            }

            public void Dispose()
            {
                if (readerWriterLock != null)
                {
                    readerWriterLock.ExitWriteLock();
                    // As with `ReadLock`, clearing the field keeps a repeated `Dispose` from
                    // exiting the write lock twice.
                    readerWriterLock = null;
                }
            }
        }
    }
}
