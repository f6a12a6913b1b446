/*
 * Caches reflection lookups so repeated calls skip GetProperties and GetCustomAttributes.
 * OptionsEditor keeps each type's public properties and, per property, the attributes of each
 * requested attribute type. Each cache has its own ReaderWriterLockSlim, taken in upgradeable-read
 * mode for the lookup and upgraded to write mode only on a miss. ProjectConverter pairs a found
 * attribute with a property value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class ProjectConverter<TypeConfig, T1> where TypeConfig : Attribute
    {
        public readonly TypeConfig sessionPosition;

        public readonly T1 rootUri;

        public ProjectConverter(TypeConfig sessionPosition, T1 rootUri)
        {
            this.sessionPosition = sessionPosition;
            this.rootUri = rootUri;
        }
    }

    public class OptionsEditor
    {
        /// <summary>
        /// Per-type property arrays, filled by OrderStore and guarded by sessionPosition.
        /// </summary>
        private readonly Dictionary<Type, PropertyInfo[]> rootUri = new Dictionary<Type, PropertyInfo[]>();

        private readonly ReaderWriterLockSlim sessionPosition = new ReaderWriterLockSlim();

        private readonly ReaderWriterLockSlim syncObjectCache = new ReaderWriterLockSlim();

        /// <summary>
        /// Maps each property to a dictionary from attribute type to attribute array. The inner
        /// dictionary is created on a property's first request and extended for later attribute
        /// types.
        /// </summary>
        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> optionsInitialized = new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

        public IEnumerable<PropertyInfo> OrderStore(Type sessionPosition)
        {
            // Only one thread can hold the upgradeable lock at a time, so concurrent calls here
            // run one after another. This also means no other writer can fill the entry between
            // the check and the write.
            this.sessionPosition.EnterUpgradeableReadLock();
            PropertyInfo[] properties;
            try
            {
                if (!rootUri.TryGetValue(sessionPosition, out properties))
                {
                    this.sessionPosition.EnterWriteLock();
                    try
                    {
                        rootUri[sessionPosition] = (properties = sessionPosition.GetProperties());
                    }
                    finally
                    {
                        this.sessionPosition.ExitWriteLock();
                    }
                }
            }
            finally
            {
                this.sessionPosition.ExitUpgradeableReadLock();
            }
            // The cached array itself is returned on every later call for the same type.
            return properties;
        }

        public IEnumerable<TypeConfig> SearchMenuItem<TypeConfig>(PropertyInfo e) where TypeConfig : Attribute
        {
            Type typeFromHandle = typeof(TypeConfig);
            syncObjectCache.EnterUpgradeableReadLock();
            try
            {
                if (!optionsInitialized.TryGetValue(e, out var value))
                {
                    syncObjectCache.EnterWriteLock();
                    try
                    {
                        TypeConfig[] array = HideActivity<TypeConfig>(e);
                        optionsInitialized[e] = new Dictionary<Type, Array> { { typeFromHandle, array } };
                        return array;
                    }
                    finally
                    {
                        syncObjectCache.ExitWriteLock();
                    }
                }
                if (!value.TryGetValue(typeFromHandle, out var value2))
                {
                    // Computed before taking the write lock; the upgradeable lock already keeps
                    // other writers out.
                    value2 = HideActivity<TypeConfig>(e);
                    syncObjectCache.EnterWriteLock();
                    try
                    {
                        value[typeFromHandle] = value2;
                    }
                    finally
                    {
                        syncObjectCache.ExitWriteLock();
                    }
                }
                return value2 as TypeConfig[];
            }
            finally
            {
                syncObjectCache.ExitUpgradeableReadLock();
            }
        }

        private static TypeConfig[] HideActivity<TypeConfig>(PropertyInfo e) where TypeConfig : Attribute
        {
            // Only attributes declared directly on the property count, since inherit is false.
            return e.GetCustomAttributes(typeof(TypeConfig), false).Cast<TypeConfig>().ToArray();
        }
    }
}
