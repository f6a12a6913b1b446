/*
 * Holds captured values in a dictionary keyed by arbitrary objects, and serializes that dictionary
 * as a data contract member. Value types that the serializer must know are registered through a
 * static set, which the KnownType attribute reads. Every access to the dictionary locks on the
 * dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Snapshotting
{
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    public class Snapshot
    {
        #region STATIC

        private static readonly HashSet<Type> m_knownTypes = new HashSet<Type>();

        public static void AddKnownTypes(params Type[] types)
        {
            lock (m_knownTypes)
                m_knownTypes.AddRange(types);
        }

        public static IEnumerable<Type> GetKnownTypes()
        {
            lock (m_knownTypes)
                return m_knownTypes;
        }

        #endregion

        #region C'TOR

        public Snapshot()
        {
        }

        #endregion

        #region PROPERTIES

        [DataMember]
        private Dictionary<object, object> m_valuesByKey = new Dictionary<object, object>();

        /// <summary>
        /// The data contract serializer does not run field initializers, so the field would stay
        /// null when the data lacks it. Creating the dictionary here means the locks below never
        /// lock on null.
        /// </summary>
        [OnDeserialized]
        private void EnsureValuesByKey(StreamingContext _)
        {
            if (m_valuesByKey == null)
                m_valuesByKey = new Dictionary<object, object>();
        }

        /// <summary>
        /// Returns a new copy each time, so changes to the result do not reach the snapshot.
        /// </summary>
        public Dictionary<object, object> ValuesByKey
        {
            get
            {
                lock (m_valuesByKey)
                    return new Dictionary<object, object>(m_valuesByKey);
            }
        }

        public bool HasData
        {
            get
            {
                lock (m_valuesByKey)
                    return m_valuesByKey.Count != 0;
            }
        }

        #endregion

        public void UpdateValue(object key, object value)
        {
            lock (m_valuesByKey)
                m_valuesByKey[key] = value;
        }

        public object GetValue(object key)
        {
            lock (m_valuesByKey)
                return m_valuesByKey.TryGetValueOrDefault(key);
        }

        /// <summary>
        /// Returns false with a default value when the key is missing. A stored value of a
        /// different type makes the cast throw InvalidCastException.
        /// </summary>
        public bool GetValue<TValue>(object key, out TValue typedValue)
        {
            lock (m_valuesByKey)
            {
                if (!m_valuesByKey.TryGetValue(key, out object value))
                {
                    typedValue = default;

                    return false;
                }

                typedValue = (TValue)value;

                return true;
            }
        }

        public bool Remove(object key)
        {
            lock (m_valuesByKey)
                return m_valuesByKey.Remove(key);
        }
    }
}
