/*
 * Caches reflection results, so each type's property list and each property's attributes of a
 * given type are read once and then served from dictionaries. Each cache has its own
 * ReaderWriterLockSlim. Lookups take the upgradeable read lock and step up to the write lock only
 * to add an entry. Only one thread can hold the upgradeable lock at a time, so calls to the same
 * method run one after another.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Reflection;using System.Threading;
namespace PRIRORA.UtilsLib
{
    public class DockingPaneDesigner
    {
        private readonly ReaderWriterLockSlim propertiesLock = new ReaderWriterLockSlim();
        private readonly Dictionary<Type, PropertyInfo[]> propertiesCache = new Dictionary<Type, PropertyInfo[]>();
        private readonly ReaderWriterLockSlim attributesLock = new ReaderWriterLockSlim();
        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> attributesCache = new Dictionary<PropertyInfo, Dictionary<Type, Array>>();
        /// <summary>
        /// Returns the public properties from Type.GetProperties; every caller for the same type
        /// gets the same cached array.
        /// </summary>
        public IEnumerable<PropertyInfo> DeployAddin(Type type)
        {
            PropertyInfo[] properties;
            propertiesLock.EnterUpgradeableReadLock();
            try {
                if (!propertiesCache.TryGetValue(type, out properties)) {
                    propertiesLock.EnterWriteLock();
                    try {
                        propertiesCache[type] = properties = type.GetProperties();
                    }
                    finally {
                        propertiesLock.ExitWriteLock();
                    }
                }
            }
            finally {
                propertiesLock.ExitUpgradeableReadLock();
            }

            return properties;
        }

        public IEnumerable<TAttribute> CloneOptions<TAttribute>(PropertyInfo property) where TAttribute: Attribute
        {
            var attributeType = typeof(TAttribute);
            attributesLock.EnterUpgradeableReadLock();
            try {
                Dictionary<Type, Array> byType;
                // On the first request for this property, its inner dictionary is built with this
                // attribute type as its only entry.
                if (!attributesCache.TryGetValue(property, out byType)) {
                    attributesLock.EnterWriteLock();
                    try {
                        var attributes = ReadAttributes<TAttribute>(property);
                        attributesCache[property] = new Dictionary<Type, Array>{{attributeType, attributes}};
                        return attributes;
                    }
                    finally {
                        attributesLock.ExitWriteLock();
                    }
                }

                Array cached;
                if (!byType.TryGetValue(attributeType, out cached)) {
                    // The attributes are read under the upgradeable lock, which keeps other
                    // callers out, and are then stored under the write lock.
                    cached = ReadAttributes<TAttribute>(property);
                    attributesLock.EnterWriteLock();
                    try {
                        byType[attributeType] = cached;
                    }
                    finally {
                        attributesLock.ExitWriteLock();
                    }
                }

                return cached as TAttribute[];
            }
            finally {
                attributesLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// inherit is false, so only attributes declared on the property itself are returned, and
        /// an empty array when there are none.
        /// </summary>
        private static TAttribute[] ReadAttributes<TAttribute>(PropertyInfo property) where TAttribute: Attribute => property.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray();
    }
}
