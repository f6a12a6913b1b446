using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Caches reflection results per type and per property so repeated lookups skip reflection.
    /// Each cache has its own lock.
    /// </summary>
    public class PathSerializer
    {
        private readonly ReaderWriterLockSlim propertiesLock = new ReaderWriterLockSlim();
        private readonly Dictionary<Type, PropertyInfo[]> propertiesCache = new Dictionary<Type, PropertyInfo[]>();
        private readonly ReaderWriterLockSlim attributesLock = new ReaderWriterLockSlim();
        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> attributesCache = new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

        /// <summary>
        /// Returns the public properties of a type.
        /// </summary>
        /// <param name="type">The type whose properties are returned.</param>
        /// <returns>The public properties of the type.</returns>
        public IEnumerable<PropertyInfo> JoinPage(Type type)
        {
            PropertyInfo[] properties;
            // Only one thread can hold the upgradeable read lock at a time. The lookup and fill
            // therefore cannot race, and GetProperties runs once per type.
            propertiesLock.EnterUpgradeableReadLock();
            try
            {
                if (!propertiesCache.TryGetValue(type, out properties))
                {
                    propertiesLock.EnterWriteLock();
                    try
                    {
                        // GetProperties without flags returns the public instance and static
                        // properties.
                        propertiesCache[type] = properties = type.GetProperties();
                    }
                    finally
                    {
                        propertiesLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                propertiesLock.ExitUpgradeableReadLock();
            }

            return properties;
        }

        /// <summary>
        /// Enumerates the attributes of the property.
        /// </summary>
        /// <typeparam name="TAttribute">The attribute to get.</typeparam>
        /// <param name="property">The property to get the attribute for.</param>
        /// <returns>An enumeration of the attributes applied to the property.</returns>
        public IEnumerable<TAttribute> FreeControl<TAttribute>(PropertyInfo property) where TAttribute : Attribute
        {
            Type attributeType = typeof(TAttribute);

            attributesLock.EnterUpgradeableReadLock();
            try
            {
                Dictionary<Type, Array> byType;
                // First lookup for this property: its inner dictionary is created already holding
                // this attribute type.
                if (!attributesCache.TryGetValue(property, out byType))
                {
                    attributesLock.EnterWriteLock();
                    try
                    {
                        TAttribute[] attributes = ReadAttributes<TAttribute>(property);
                        attributesCache[property] = new Dictionary<Type, Array> { { attributeType, attributes } };
                        return attributes;
                    }
                    finally
                    {
                        attributesLock.ExitWriteLock();
                    }
                }

                Array cached;
                // The property is known but this attribute type is not. The read happens before
                // the write lock is taken, still guarded by the upgradeable lock held above.
                if (!byType.TryGetValue(attributeType, out cached))
                {
                    cached = ReadAttributes<TAttribute>(property);
                    attributesLock.EnterWriteLock();
                    try
                    {
                        byType[attributeType] = cached;
                    }
                    finally
                    {
                        attributesLock.ExitWriteLock();
                    }
                }

                // The array stored under attributeType was built as TAttribute[], so this cast
                // yields that array. An attribute type with no matches gives an empty array.
                return cached as TAttribute[];
            }
            finally
            {
                attributesLock.ExitUpgradeableReadLock();
            }
        }

        private static TAttribute[] ReadAttributes<TAttribute>(PropertyInfo property) where TAttribute : Attribute
        {
            // Inherit is false, so attributes declared only on an overridden base property are not
            // returned.
            return property.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray();
        }
    }

    public static class NetworkFactory
    {
        private static readonly PathSerializer serializer = new PathSerializer();

        /// <summary>
        /// Finds an attribute of the specified type on a member and
        /// return that attribute, and the value for that member.
        /// </summary>
        /// <typeparam name="TAttribute">The attribute type.</typeparam>
        /// <typeparam name="TValue">The property type.</typeparam>
        /// <param name="instance">The instance to get the property value for.</param>
        /// <param name="property">The property to get the attribute for, and use with the instance.</param>
        /// <returns>An object containg the attribute and value.</returns>
        public static PaneService<TAttribute, TValue> DisposeAspect<TAttribute, TValue>(this object instance, PropertyInfo property)
            where TAttribute : Attribute
        {
            // Only the first matching attribute is used, and the result is null when the property
            // has none.
            TAttribute attribute = serializer.FreeControl<TAttribute>(property).FirstOrDefault();
            if (attribute == null)
            {
                return null;
            }

            // An exception thrown by the getter reaches the caller wrapped in
            // TargetInvocationException.
            object value = property.GetValue(instance, null);
            // A value that is not a TValue, null included, becomes default(TValue).
            return new PaneService<TAttribute, TValue>(attribute, value is TValue ? (TValue)value : default(TValue));
        }
    }
}
