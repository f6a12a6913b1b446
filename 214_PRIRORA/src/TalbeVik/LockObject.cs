using System;
using System.Globalization;

// ReSharper disable InconsistentNaming

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Wraps a lock object of a given type so that it can be handled through <see cref="ILockObject"/>.
    /// </summary>
    /// <typeparam name="T0">object containing lock</typeparam>
    internal class LockObject<T0> : ILockObject
    {
        /// <summary>
        /// The lock object
        /// </summary>
        private readonly T0 lockObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="LockObject{T0}"/> class.
        /// </summary>
        /// <param name="lockObject">The lock object.</param>
        public LockObject(T0 lockObject)
        {
            this.lockObject = lockObject;
        }

        /// <summary>
        /// Returns the lock object as the requested type.
        /// </summary>
        /// <typeparam name="T">type of lock object requested</typeparam>
        /// <returns>The lock object.</returns>
        public T GetLock<T>()
        {
            // The cast succeeds only when T is exactly T0; a base type or interface of T0 still
            // fails, because LockObject<T> is a different closed generic type.
            var resultOfT = this as LockObject<T>;
            if (resultOfT != null)
            {
                return resultOfT.lockObject;
            }

            // Any other T is reported as a cast failure naming both the stored and requested
            // types.
            throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof(T0), typeof(T)));
        }

        /// <summary>
        /// The type of the lock object.
        /// </summary>
        /// <returns>The runtime type of the lock object.</returns>
        public Type GetLockType()
        {
            // This is the runtime type of the stored object, which may be more derived than T0; a
            // null lock object throws here.
            return lockObject.GetType();
        }

        /// <summary>
        /// The string version of the lock object.
        /// </summary>
        /// <returns>The lock object's string representation.</returns>
        public string GetLockString()
        {
            // Throws NullReferenceException if the wrapper was built with a null lock object.
            return lockObject.ToString();
        }
    }
}
