/*
 * Extensions that hold a ReaderWriterLockSlim read lock for the lifetime of an enumeration.
 * InsertLine returns a lazy wrapper, and each of its GetEnumerator calls goes through ChangePath.
 * ChangePath takes the read lock as the enumerator is created and releases it when that enumerator
 * is disposed, which foreach does at the end or on an exception.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class VectorHelper
    {
        public static IEnumerable<T> InsertLine<T>(this IEnumerable<T> source, ReaderWriterLockSlim readLock)
        {
            return new LockedEnumerable<T>(source, readLock);
        }

        /// <summary>
        /// The lock is already held on return, so the caller must dispose the enumerator on the
        /// thread that created it.
        /// </summary>
        public static IEnumerator<T> ChangePath<T>(this IEnumerable<T> source, ReaderWriterLockSlim readLock)
        {
            // The source enumerator is obtained before the lock is entered, so a throwing
            // GetEnumerator leaves the lock untaken.
            return new LockedEnumerator<T>(source.GetEnumerator(), readLock);
        }

        private class LockedEnumerable<T> : IEnumerable<T>
        {
            private readonly IEnumerable<T> source;
            private readonly ReaderWriterLockSlim readLock;

            public LockedEnumerable(IEnumerable<T> source, ReaderWriterLockSlim readLock)
            {
                this.source = source;
                this.readLock = readLock;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return source.ChangePath(readLock);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class LockedEnumerator<T> : IEnumerator<T>
        {
            private readonly IEnumerator<T> inner;
            private readonly ReaderWriterLockSlim readLock;

            public LockedEnumerator(IEnumerator<T> inner, ReaderWriterLockSlim readLock)
            {
                this.inner = inner;
                this.readLock = readLock;
                this.readLock.EnterReadLock();
            }

            public void Dispose()
            {
                // Each enumerator enters the lock once, so a second Dispose calls ExitReadLock
                // without a held lock and throws SynchronizationLockException.
                readLock.ExitReadLock();
                inner.Dispose();
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Reset()
            {
                inner.Reset();
            }

            public T Current
            {
                get { return inner.Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }
        }
    }
}
