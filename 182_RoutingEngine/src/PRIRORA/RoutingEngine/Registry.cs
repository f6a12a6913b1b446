using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Provides a mechanism for a key to uniquely resolve to the value contained herein - a map (or lookup table), keyed on 
    /// an enumeration to unique values - to provide guaranteed uniqueness.  
    /// </summary>
    /// <typeparam name="TKey">
    /// The type of the value used to uniquely identify items in the registry - typically an enumeration is passed as 
    /// the key
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The type of the value being registered
    /// </typeparam>
    public class Registry<TKey, TValue>
        where TKey : struct
    {
        /// <summary>
        /// The concurrent dictionary lets Register, Get and removal run from several threads
        /// without an outer lock.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, TValue> entries;

        #region Constructor

        /// <summary>
        /// Constructor.  Does not require any parameters.
        /// </summary>
        public Registry()
        {
            entries = new ConcurrentDictionary<TKey, TValue>();
        }
        #endregion

        #region Public Methods

        #region Register

        /// <summary>
        /// Register a value with the registry
        /// </summary>
        /// <param name="key">The key used to access the registry</param>
        /// <param name="value">The value being registered</param>
        /// <returns>Whether the value has been registered</returns>
        public bool Register(TKey key, TValue value)
        {
            // Null values are refused so that Get can use a null result to mean "not registered";
            // TryAdd then rejects a second value for a key already present, so the first
            // registration wins.
            if (value == null)
                return false;
            
            return entries.TryAdd(key, value);
        }
        #endregion
        #region Remove
        /// <summary>
        /// Removes the entry for the key and reports whether one was there; removing an absent key
        /// returns false and leaves the registry unchanged.
        /// </summary>
        internal bool AddCommand(TKey key)
        {
            return this.entries.TryRemove(key, out _);
        }
        #endregion

        #region IsRegistered
        /// <summary>
        /// Returns whether a value is associated with the key provided.
        /// </summary>
        /// <param name="key">The key to be used to look up the value</param>
        /// <returns>
        /// True if a value is registered under the specified key or false otherwise
        /// </returns>
        public bool IsRegistered(TKey key)
        {
            return entries.ContainsKey(key);
        }
        #endregion
        #region Resolve

        /// <summary>
        /// Uses the registry to determine what unique key is associated with the value provided.
        /// </summary>
        /// <param name="value">The value to look for in the registry</param>
        /// <returns>
        /// Returns the value to the key associated with that value, or the default (null, 0) of the key type
        /// if the type is not registered
        /// </returns>
        public TKey Resolve(TValue value)
        {
            // Scans every entry, so the cost grows with the registry size. If several keys hold
            // equal values, which key is returned is not defined. An unmatched value gives
            // default(TKey), which may also be a registered key, so use IsRegistered to tell the
            // cases apart.
            return entries.FirstOrDefault(entry => entry.Value.Equals(value)).Key;
        }
        #endregion
        #region Get

        /// <summary>
        /// Returns the value to the key provided (if that key is registered).
        /// </summary>
        /// <param name="key">The key to be used to look up the value</param>
        /// <returns>
        /// Returns the value associated with the key provided or, alternatively, the default value (zero/null) if the value is not
        /// provided.
        /// </returns>
        public TValue Get(TKey key)
        {
            // A missing key yields default(TValue); because Register never stores null, a null
            // result for a reference type means the key is absent.
            if (!entries.TryGetValue(key, out var outValue))
                return default;
            return outValue;
        }
        #endregion
        #endregion
    }
}
