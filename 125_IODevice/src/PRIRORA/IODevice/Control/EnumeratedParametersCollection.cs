/*
 * Exposes a fixed, enum-keyed set of DeviceParameter objects through both IDictionary and
 * IReadOnlyDictionary, passing every read straight to the wrapped Dictionary and answering every
 * write with NotSupportedException. The wrapped dictionary is the one handed to the constructor,
 * so entries its owner adds or removes later still show through here. A missing key read through
 * the indexer first fails an assertion and then rethrows, while ContainsKey and TryGetValue test
 * for a key without throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Control
{
    /// <summary>
    /// A wrapper around an IEnumeration/Parameter <c>Dictionary</c> collection.
    /// </summary>
    /// <typeparam name="TEnum">Enumeration type for typesafe lookups</typeparam>
    public sealed class EnumeratedParametersCollection<TEnum> : IDictionary<TEnum, DeviceParameter>,
                                                                IReadOnlyDictionary<TEnum, DeviceParameter>
        where TEnum : struct
    {
        /// <summary>
        /// Holds the caller's dictionary reference itself, not a copy.
        /// </summary>
        private readonly Dictionary<TEnum, DeviceParameter> parameters;

        /// <summary>Ctor</summary>
        /// <param name="parametersByEnumEntry">Collection of <c>Parameter</c>s indexed by their Enumeration member entry</param>
        public EnumeratedParametersCollection(Dictionary<TEnum, DeviceParameter> parametersByEnumEntry)
        {
            parameters = parametersByEnumEntry;
        }

        /// <summary>Returns the parameter for the specified enumerator</summary>
        public DeviceParameter this[TEnum key]
        {
            get
            {
                try
                {
                   // On a missing key the assertion runs first, and then the original
                   // KeyNotFoundException is rethrown to the caller.
                   return parameters[key];
                }
                catch (KeyNotFoundException)
                {
                    PriroraAssert.Assert(false);

                    throw;
                }
            }

            set
            {
                // The key set is fixed by whoever built the dictionary, so replacing an entry
                // through this wrapper is refused.
                throw new NotSupportedException();
            }
        }

        public ICollection<TEnum> Keys => parameters.Keys;

        /// <summary>
        /// The read-only view hands back the same key collection as the IDictionary view.
        /// </summary>
        IEnumerable<TEnum> IReadOnlyDictionary<TEnum, DeviceParameter>.
                Keys => parameters.Keys;

        public ICollection<DeviceParameter> Values => parameters.Values;

        IEnumerable<DeviceParameter> IReadOnlyDictionary<TEnum, DeviceParameter>.
                Values => parameters.Values;

        /// <inherit/>
        public IEnumerator<KeyValuePair<TEnum, DeviceParameter>> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        /// <summary>
        /// Reports true to match the mutators below, which all throw.
        /// </summary>
        bool ICollection<KeyValuePair<TEnum, DeviceParameter>>.IsReadOnly => true;

        bool ICollection<KeyValuePair<TEnum, DeviceParameter>>.Contains(KeyValuePair<TEnum, DeviceParameter> item)
        {
            // A pair counts as present only when both its key and its DeviceParameter value match
            // an entry.
            return parameters.Contains(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool IDictionary<TEnum, DeviceParameter>.ContainsKey(TEnum key)
        {
            return parameters.ContainsKey(key);
        }

        bool IReadOnlyDictionary<TEnum, DeviceParameter>.ContainsKey(TEnum key)
        {
            // Routes through the IDictionary implementation so both interfaces answer ContainsKey
            // the same way.
            return ((IDictionary<TEnum, DeviceParameter>)this).
                        ContainsKey(key);
        }

        bool IDictionary<TEnum, DeviceParameter>.TryGetValue(TEnum key, 
                                                                     out DeviceParameter value)
        {
            return parameters.TryGetValue(key, out value);
        }

        bool IReadOnlyDictionary<TEnum, DeviceParameter>.TryGetValue(TEnum key, 
                                                                     out DeviceParameter value)
        {
            return parameters.TryGetValue(key, out value);
        }

        void ICollection<KeyValuePair<TEnum, DeviceParameter>>.Add(KeyValuePair<TEnum, DeviceParameter> item)
        {
            throw new NotSupportedException();
        }

        bool ICollection<KeyValuePair<TEnum, DeviceParameter>>.Remove(KeyValuePair<TEnum, DeviceParameter> item)
        {
            throw new NotSupportedException();
        }

        void ICollection<KeyValuePair<TEnum, DeviceParameter>>.Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The cast reaches Dictionary's explicit pair-copying implementation, which is not
        /// callable on the Dictionary type directly.
        /// </summary>
        void ICollection<KeyValuePair<TEnum, DeviceParameter>>.CopyTo(
            KeyValuePair<TEnum, DeviceParameter>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TEnum, DeviceParameter>>)parameters).CopyTo(array, arrayIndex);
        }

        void IDictionary<TEnum, DeviceParameter>.Add(TEnum key, DeviceParameter value)
        {
            throw new NotSupportedException();
        }

        bool IDictionary<TEnum, DeviceParameter>.Remove(TEnum key)
        {
            throw new NotSupportedException();
        }

        /// <value>A type safe count with no conversions</value>
        public int Count => parameters.Count;
    }
}
