/*
 * Caches reflection results per instance: the properties of a type, and a property's attributes of
 * a requested type. Each cache has its own ReaderWriterLockSlim. Both lookups take an upgradeable
 * read lock, read the dictionary, and enter the write lock only on a miss. Only one thread can
 * hold an upgradeable lock at a time, so calls into the same cache run one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class TreeNodeType
    {
        private readonly ReaderWriterLockSlim _typeCacheLock = new ReaderWriterLockSlim();
        private readonly Dictionary<Type, PropertyInfo[]> _typeCache = new Dictionary<Type, PropertyInfo[]>();

        private readonly ReaderWriterLockSlim _attribCacheLock = new ReaderWriterLockSlim();

        // propInfo -> attribType -> [att1, att2]
        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> _attribCache =
            new Dictionary<PropertyInfo, Dictionary<Type, Array>>();


        public IEnumerable<PropertyInfo> ReplaceControl(Type type)
        {
            // Holding the upgradeable lock across both the check and the insert means two threads
            // cannot both miss and fill the same type.
            _typeCacheLock.EnterUpgradeableReadLock();
            try
            {
                PropertyInfo[] infos;
                if (!_typeCache.TryGetValue(type, out infos))
                {
                    _typeCacheLock.EnterWriteLock();
                    try
                    {
                        // GetProperties with no binding flags returns public instance and static
                        // properties; callers receive the cached array itself.
                        _typeCache[type] = infos = type.GetProperties();
                    }
                    finally
                    {
                        _typeCacheLock.ExitWriteLock();
                    }
                }
                return infos;
            }
            finally
            {
                _typeCacheLock.ExitUpgradeableReadLock();
            }
        }

        public IEnumerable<TAttribute> AllocateEmulator<TAttribute>(PropertyInfo propInfo)
            where TAttribute : Attribute
        {
            Type attribType = typeof(TAttribute);

            _attribCacheLock.EnterUpgradeableReadLock();
            try
            {
                Dictionary<Type, Array> cache;
                if (!_attribCache.TryGetValue(propInfo, out cache))
                {
                    _attribCacheLock.EnterWriteLock();
                    try
                    {
                        // On the first request for this property, the inner dictionary is created
                        // with this single entry, and the array is returned while the write lock
                        // is still held.
                        TAttribute[] arr = CleanForm<TAttribute>(propInfo);
                        _attribCache[propInfo] = new Dictionary<Type, Array> { { attribType, arr } };
                        return arr;
                    }
                    finally
                    {
                        _attribCacheLock.ExitWriteLock();
                    }
                }
                Array arrAttrs;
                if (!cache.TryGetValue(attribType, out arrAttrs))
                {
                    // Attributes are read before the write lock is entered; the upgradeable lock
                    // already keeps other callers from filling this key.
                    arrAttrs = CleanForm<TAttribute>(propInfo);
                    _attribCacheLock.EnterWriteLock();
                    try
                    {
                        cache[attribType] = arrAttrs;
                    }
                    finally
                    {
                        _attribCacheLock.ExitWriteLock();
                    }
                }
                // The as cast succeeds because every array stored under attribType was built as
                // TAttribute[] for that same type.
                return arrAttrs as TAttribute[];
            }
            finally
            {
                _attribCacheLock.ExitUpgradeableReadLock();
            }
        }

        private static TAttribute[] CleanForm<TAttribute>(PropertyInfo propInfo) where TAttribute : Attribute
        {
            // Cast turns the object[] result into a typed array of the matching attributes.
            return propInfo.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray();
        }
    }
}
