using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Wraps an enumerable so that each enumeration holds a read lock on a given
    /// ReaderWriterLockSlim from its start until its enumerator is disposed. AsLockedReader returns
    /// a lazy enumerable that locks afresh in each GetEnumerator call, while GetLockedReader locks
    /// at once and returns the enumerator. A foreach loop disposes the enumerator, and so releases
    /// the lock, even when the loop exits early or throws.
    /// </summary>
    public static class ThreadSafeEnumeration
    {
        public static IEnumerable<T> AsLockedReader<T>(this IEnumerable<T> theEnumerable, ReaderWriterLockSlim rwLock)
        {
            PriroraAssert.Assert(theEnumerable != null);
            PriroraAssert.Assert(rwLock != null);

            return new ReaderEnumerable<T>(theEnumerable, rwLock);
        }

        /// <summary>
        /// The read lock is already held on return, so the caller must dispose the enumerator on
        /// the same thread; ReaderWriterLockSlim throws when a different thread exits the lock.
        /// </summary>
        public static IEnumerator<T> GetLockedReader<T>(this IEnumerable<T> theEnumerable, ReaderWriterLockSlim rwLock)
        {
            PriroraAssert.Assert(theEnumerable != null);
            PriroraAssert.Assert(rwLock != null);

            return new ReaderEnumerator<T>(theEnumerable, rwLock);
        }

        private class ReaderEnumerator<T> : IEnumerator<T>
        {
            private readonly IEnumerator<T> m_wrappedEnumerator;
            private readonly ReaderWriterLockSlim m_lock;

            public ReaderEnumerator(IEnumerable<T> theEnumerable, ReaderWriterLockSlim rwLock)
            {
                PriroraAssert.Assert(theEnumerable != null);
                PriroraAssert.Assert(rwLock != null);

                m_lock = rwLock;
                // The lock is taken before GetEnumerator, so the wrapped enumerator is created
                // under it; a lock built without recursion support throws LockRecursionException
                // here if this thread already holds it.
                m_lock.EnterReadLock();
                m_wrappedEnumerator = theEnumerable.GetEnumerator();
            }

            public void Dispose()
            {
                // The wrapped enumerator is disposed while the read lock is still held, before the
                // lock is released.
                m_wrappedEnumerator.Dispose();
                m_lock.ExitReadLock();
            }

            public bool MoveNext()
            {
                return m_wrappedEnumerator.MoveNext();
            }

            public void Reset()
            {
                m_wrappedEnumerator.Reset();
            }

            public T Current => m_wrappedEnumerator.Current;

            object IEnumerator.Current => Current;
        }

        private class ReaderEnumerable<T> : IEnumerable<T>
        {
            private readonly IEnumerable<T> m_wrappedEnumerable;
            private readonly ReaderWriterLockSlim m_lock;

            public ReaderEnumerable(IEnumerable<T> wrappedEnumerable, ReaderWriterLockSlim rwLock)
            {
                PriroraAssert.Assert(wrappedEnumerable != null);
                PriroraAssert.Assert(rwLock != null);

                m_wrappedEnumerable = wrappedEnumerable;
                m_lock = rwLock;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return m_wrappedEnumerable.GetLockedReader<T>(m_lock);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
