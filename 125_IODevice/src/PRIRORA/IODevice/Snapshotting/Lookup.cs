/*
 * Keeps values keyed by an arbitrary key, creating a value through a factory the first time Update
 * meets a key. The non-generic base holds a static registry of extra types, which the data
 * contract serializer reads through the KnownType attribute. Types must be registered through
 * AddKnownTypes before serializing or deserializing. Disposing clears the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Snapshotting
{
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    public abstract class Lookup : IDisposable
    {
        #region STATIC

        private static readonly HashSet<Type> m_knownTypes = new HashSet<Type>();

        /// <summary>
        /// Registered types go into a set, so registering a type twice keeps one entry.
        /// </summary>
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

        protected Lookup()
        {
        }

        #endregion

        #region IDispose

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }

    [DataContract]
    public class Lookup<TKey, TValue> : Lookup
    {
        protected Dictionary<TKey, TValue> m_valueByKey = new Dictionary<TKey, TValue>();

        private readonly Func<TValue> m_valueFactory;

        public bool HasData => m_valueByKey.Count != 0;

        public Lookup(Func<TValue> valueFactory)
        {
            m_valueFactory = valueFactory;
        }

        /// <summary>
        /// Runs the action only for a key that already exists, and returns whether it ran. It never
        /// creates a value.
        /// </summary>
        public bool Access(TKey key, Action<TValue> valueAction)
        {
            if (!m_valueByKey.TryGetValue(key, out TValue value))
                return false;

            valueAction(value);

            return true;
        }

        /// <summary>
        /// On the first Update for a key, the factory's result is stored before the action runs, so
        /// the action always changes the stored value.
        /// </summary>
        public void Update(TKey key, Action<TValue> valueAction)
        {
            if (!m_valueByKey.TryGetValue(key, out TValue value))
                m_valueByKey[key] = value = m_valueFactory();

            valueAction(value);
        }

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    m_valueByKey.Clear();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
