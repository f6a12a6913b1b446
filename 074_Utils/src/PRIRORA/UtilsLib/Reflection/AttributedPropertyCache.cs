/*
 * Caches reflection results behind two ReaderWriterLockSlim locks: the public properties of each
 * type, and for each property the attributes of each requested attribute type. A lookup takes an
 * upgradeable read lock, which only one thread can hold at a time. It escalates to the write lock
 * only when an entry must be added, so after the first call a lookup is a plain dictionary read.
 * Dispose releases both locks, and the cache must not be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib.Reflection
{
    public class AttributedPropertyCache : IDisposable
    {
        /// <summary>
        /// Guards m_typePropertyInfoCache only; the attribute cache has its own lock.
        /// </summary>
        private readonly ReaderWriterLockSlim m_typePropertyInfoCacheLock = new ReaderWriterLockSlim();
        private readonly Dictionary<Type, PropertyInfo[]> m_typePropertyInfoCache = new Dictionary<Type, PropertyInfo[]>();

        private readonly ReaderWriterLockSlim m_propertyInfoCustomAttributesCacheLock = new ReaderWriterLockSlim();
        /// <summary>
        /// The outer key is the property and the inner key the attribute type; each stored Array is
        /// the TAttribute[] built for that key, which the cast in GetCustomAttributes relies on.
        /// </summary>
        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> m_propertyInfoCustomAttributesCache = new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

        public IEnumerable<PropertyInfo> GetPropertyInfo(Type type)
        {
            m_typePropertyInfoCacheLock.EnterUpgradeableReadLock();
            try
            {
                PropertyInfo[] cachedPropertyInfo;
                if (!m_typePropertyInfoCache.TryGetValue(type, out cachedPropertyInfo))
                {
                    m_typePropertyInfoCacheLock.EnterWriteLock();
                    try
                    {
                        // Type.GetProperties() returns only public properties, so non-public ones
                        // never reach the cache.
                        m_typePropertyInfoCache[type] = cachedPropertyInfo = type.GetProperties();
                    }
                    finally
                    {
                        m_typePropertyInfoCacheLock.ExitWriteLock();
                    }
                }

                // The cached array itself is returned, so every caller for a type sees the same
                // instance.
                return cachedPropertyInfo;
            }
            finally
            {
                m_typePropertyInfoCacheLock.ExitUpgradeableReadLock();
            }
        }

        public IEnumerable<TAttribute> GetCustomAttributes<TAttribute>(PropertyInfo propertyInfo) where TAttribute : Attribute
        {
            var attrType = typeof(TAttribute);

            m_propertyInfoCustomAttributesCacheLock.EnterUpgradeableReadLock();
            try
            {
                Dictionary<Type, Array> propertyInfoCachedAttrs;
                if (!m_propertyInfoCustomAttributesCache.TryGetValue(propertyInfo, out propertyInfoCachedAttrs))
                {
                    m_propertyInfoCustomAttributesCacheLock.EnterWriteLock();
                    try
                    {
                        // On the first request for this property, the inner dictionary holds just
                        // this attribute type; other attribute types are added below on later
                        // calls.
                        var customAttrs = GetCustomAttributesByReflection<TAttribute>(propertyInfo);

                        m_propertyInfoCustomAttributesCache[propertyInfo] = new Dictionary<Type, Array>
                        {
                            {attrType, customAttrs}
                        };

                        // Returning here still runs both finally blocks, the write lock's first
                        // and then the upgradeable lock's.
                        return customAttrs;
                    }
                    finally
                    {
                        m_propertyInfoCustomAttributesCacheLock.ExitWriteLock();
                    }
                }

                Array cachedAttrs;
                if (!propertyInfoCachedAttrs.TryGetValue(attrType, out cachedAttrs))
                {
                    // Reflection runs before the write lock is entered; the upgradeable lock keeps
                    // other lookups out meanwhile, so no other thread can add this key in between.
                    cachedAttrs = GetCustomAttributesByReflection<TAttribute>(propertyInfo);

                    m_propertyInfoCustomAttributesCacheLock.EnterWriteLock();
                    try
                    {
                        propertyInfoCachedAttrs[attrType] = cachedAttrs;
                    }
                    finally
                    {
                        m_propertyInfoCustomAttributesCacheLock.ExitWriteLock();
                    }
                }

                // A property without the attribute stores and returns an empty array, so misses
                // are cached too.
                return cachedAttrs as TAttribute[];
            }
            finally
            {
                m_propertyInfoCustomAttributesCacheLock.ExitUpgradeableReadLock();
            }
        }

        private static TAttribute[] GetCustomAttributesByReflection<TAttribute>(PropertyInfo propertyInfo)
            where TAttribute : Attribute
        {
            return propertyInfo.GetCustomAttributes(typeof (TAttribute), false).Cast<TAttribute>().ToArray();
        }

        /// <summary>
        /// Disposes the locks only on the Dispose() path; this class declares no finalizer, so the
        /// false branch does nothing.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                m_typePropertyInfoCacheLock.Dispose();
                m_propertyInfoCustomAttributesCacheLock.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
