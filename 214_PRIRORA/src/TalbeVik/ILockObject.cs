using System;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Interface used to define a lock object (as a type and a raw object) and an association mechanism capable of 
    /// returning a reference to a lock object as required (the association mechanism relies on knowing, using generics, what the
    /// lock object type is at the time it is called)
    /// </summary>
    internal interface ILockObject
    {
        /// <summary>
        /// Method used to provide a reference to a lock object based on the generic type provided
        /// </summary>
        /// <typeparam name="T">The expected type of the lock object.</typeparam>
        /// <returns>The lock object.</returns>
        T GetLock<T>();

        /// <summary>
        /// Method gives a representation of the type of the lock object
        /// </summary>
        /// <returns>The runtime type of the lock object.</returns>
        Type GetLockType();

        /// <summary>
        /// Method used to get the lock object as a string - created by the lock object itself
        /// </summary>
        /// <returns>The lock object's string representation.</returns>
        string GetLockString();
    }
}
