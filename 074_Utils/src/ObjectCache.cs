namespace PRIRORA.UtilsLib
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Utility class to maintain a stack of in-memory objects so we don't have to continually re-create them.
    /// </summary>
    /// <typeparam name="T">
    /// Class that is to be wrapped
    /// </typeparam>
    /// 
    /// <remarks>T must implement the CommandStack interface (which is constraint) and
    /// have a parameterless constructor</remarks>
    public class ObjectCache<T> where T : CommandStack, new()
    {
        /// <summary>
        ///   Cached instances.
        /// </summary>
        private readonly Stack<T> cache = new Stack<T>();

        /// <summary>
        ///   Sync object for multi-thread access.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the ObjectCache class.
        /// </summary>
        public ObjectCache()
        {
        }

        /// <summary>
        /// Get an instance from the cache, or create a new one if necessary.
        /// </summary>
        /// <returns>
        /// Object to be cached
        /// </returns>
        public T Get()
        {
            lock (syncRoot)
            {
                // The newest returned instance is reused first; an empty cache creates a new T
                // instead of waiting.
                return this.cache.Count == 0 ? new T() : this.cache.Pop();
            }
        }

        /// <summary>
        /// Reset the object and put in back in the cache.
        /// </summary>
        /// <param name="item">
        /// Object being returned to the cache.
        /// </param>
        public void Return(T item)
        {
            // Reset runs outside the lock, so a slow reset does not block other callers. Nothing
            // stops the same item being returned twice, which would hand it out to two callers.
            item.Reset();
            lock (syncRoot)
            {
                this.cache.Push(item);
            }
        }
    }
}
