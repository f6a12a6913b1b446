/*
 * Caches reflection results: the public properties of each type, and the custom attributes of each
 * property grouped by attribute type. Each cache has its own ReaderWriterLockSlim; a lookup holds
 * an upgradeable read lock while checking and takes the write lock only to store a miss. Only one
 * thread at a time may hold the upgradeable lock, so lookups on the same cache run one after
 * another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class EmulatorService
    {
        private readonly ReaderWriterLockSlim propertiesLock = new ReaderWriterLockSlim();

        private readonly Dictionary<Type, PropertyInfo[]> propertiesCache =
            new Dictionary<Type, PropertyInfo[]>();

        private readonly ReaderWriterLockSlim attributesLock = new ReaderWriterLockSlim();

        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> attributesCache =
            new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

        public IEnumerable<PropertyInfo> AddDrive(Type type)
        {
            propertiesLock.EnterUpgradeableReadLock();
            PropertyInfo[] properties;
            try
            {
                // On a miss GetProperties runs once and its array is stored; later calls for the
                // type return that same array.
                if (!propertiesCache.TryGetValue(type, out properties))
                {
                    propertiesLock.EnterWriteLock();
                    try
                    { propertiesCache[type] = properties = type.GetProperties(); }
                    finally
                    { propertiesLock.ExitWriteLock(); }
                }
            }
            finally
            { propertiesLock.ExitUpgradeableReadLock(); }

            return properties;
        }

        public IEnumerable<TAttribute> FreeClient<TAttribute>(PropertyInfo property)where TAttribute : Attribute
        {
            var attributeType = typeof (TAttribute);
            attributesLock.EnterUpgradeableReadLock();
            try
            {
                Dictionary<Type, Array> byType;
                Array attributes;
                if (!attributesCache.TryGetValue(property, out byType))
                {
                    attributesLock.EnterWriteLock();
                    try
                    {
                        // First request for this property: the attributes are read under the write
                        // lock, and a new inner dictionary is made that holds just this attribute
                        // type.
                        var found = CloseAction<TAttribute>(property);
                        attributesCache[property] = new Dictionary<Type, Array>{{attributeType,found}};
                        return found;
                    }
                    finally { attributesLock.ExitWriteLock();}
                }
                if (!byType.TryGetValue(attributeType, out attributes))
                {
                    // Reflection runs before the write lock is taken; the upgradeable lock already
                    // keeps other lookups out, and the inner dictionary changes only under the
                    // write lock.
                    attributes = CloseAction<TAttribute>(property);
                    attributesLock.EnterWriteLock();
                    try { byType[attributeType] = attributes; }
                    finally { attributesLock.ExitWriteLock(); }
                }
                // Stored arrays come from CloseAction's ToArray, so the cast gives the typed array
                // back; a property without the attribute caches and returns an empty array.
                return attributes as TAttribute[];
            }
            finally { attributesLock.ExitUpgradeableReadLock(); }
        }

        private static TAttribute[] CloseAction<TAttribute>(PropertyInfo property) where TAttribute : Attribute
        {
            return property.GetCustomAttributes(typeof (TAttribute), false).Cast<TAttribute>().ToArray();
        }
    }
}
