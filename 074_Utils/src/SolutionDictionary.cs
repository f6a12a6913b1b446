using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class SolutionDictionary
    {
        /// <summary>
        /// Get a disposable read lock. Use with the "using" statement.
        /// The disposable object simply calls ExitReadLock when it is disposed.
        /// </summary>
        public static IDisposable ReplaceCondition(this ReaderWriterLockSlim rwLock, string waitContext = null)
        {
            return new AddinTree(rwLock);
        }

        /// <summary>
        /// Get a disposable write lock. Use with the "using" statement.
        /// The disposable object simply calls ExitWriteLock when it is disposed.
        /// </summary>
        public static IDisposable ChangeCondition(this ReaderWriterLockSlim rwLock, string waitContext = null)
        {
            return new ConfigService(rwLock);
        }

        // Inner class for read
        sealed class AddinTree : IDisposable
        {
            private readonly ReaderWriterLockSlim _agg;

            public AddinTree(ReaderWriterLockSlim agg)
            {
                // The lock is entered in the constructor. If entering throws, no object is
                // returned, so no exit can run without a matching enter.
                _agg = agg;
                agg.EnterReadLock();
            }

            /// <summary>
            /// This must run on the thread that entered, because ReaderWriterLockSlim tracks its
            /// holders per thread.
            /// </summary>
            public void Dispose()
            {
                _agg.ExitReadLock();
            }
        }

        // Inner class for write
        sealed class ConfigService : IDisposable
        {
            private readonly ReaderWriterLockSlim _agg;

            public ConfigService(ReaderWriterLockSlim agg)
            {
                _agg = agg;
                agg.EnterWriteLock();
            }

            public void Dispose()
            {
                _agg.ExitWriteLock();
            }
        }
    }
}
