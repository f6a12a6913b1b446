#region usings

using System.Collections.Generic;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Utility methods for use with dictionaries
    /// </summary>
    public static partial class DictionaryExtensions
    {
        #region Public Methods

        /// <summary>
        ///     Retrieve the value for the given key from the given dictionary (or return a default value, if the given key can't be
        ///     found in the dictionary)
        /// </summary>
        /// <typeparam name="TKey"> The 'key' type of the dictionary </typeparam>
        /// <typeparam name="TValue"> The 'value' type of the dictionary </typeparam>
        /// <param name="dictionary"> the given dictionary </param>
        /// <param name="key"> the given key </param>
        /// <param name="defaultValue"> the value returned when the key is missing </param>
        /// <returns> the found value, or the default value </returns>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
                                                             TKey key, TValue defaultValue)
        {
            TValue value;
            // A missing key gives defaultValue; a present key whose value is null or default still
            // returns that stored value.
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        #endregion
    }
}
