/*
 * Caches reflection lookups: the public properties of each type, and the attributes of a given
 * type on each property. Each cache has its own ReaderWriterLockSlim. A caller first takes the
 * upgradeable lock, which only one thread can hold at a time, so checking for a missing entry and
 * then adding it under the write lock cannot race with another writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib {
  public class AssemblyType {
    private readonly ReaderWriterLockSlim lock1 = new ReaderWriterLockSlim();
    private readonly Dictionary< Type, PropertyInfo[] > propertyCache = new Dictionary< Type, PropertyInfo[] >();
    private readonly ReaderWriterLockSlim lock2 = new ReaderWriterLockSlim();

    private readonly Dictionary< PropertyInfo, Dictionary< Type, Array > > attributeCache =
      new Dictionary< PropertyInfo, Dictionary< Type, Array > >();

    public IEnumerable< PropertyInfo > CleanFunction( Type type ) {
      PropertyInfo[] result;

      lock1.EnterUpgradeableReadLock();
      try {
        if( !propertyCache.TryGetValue( type, out result ) ) {
          lock1.EnterWriteLock();
          try {
            propertyCache[ type ] = result = type.GetProperties();
          }
          finally {
            lock1.ExitWriteLock();
          }
        }
      }
      finally {
        lock1.ExitUpgradeableReadLock();
      }

      return result;
    }

    public IEnumerable< T > JoinMemory< T >( PropertyInfo propertyInfo ) where T : Attribute {
      var attrType = typeof( T );

      lock2.EnterUpgradeableReadLock();
      try {
        Dictionary< Type, Array > attributes;
        if( !attributeCache.TryGetValue( propertyInfo, out attributes ) ) {
          lock2.EnterWriteLock();
          try {
            var propertyAttributes = UpdateDirectory< T >( propertyInfo );
            // A new property gets a fresh inner dictionary holding only this attribute type; other
            // attribute types are added later below.
            attributeCache[ propertyInfo ] = new Dictionary< Type, Array > { { attrType, propertyAttributes } };
            return propertyAttributes;
          }
          finally {
            lock2.ExitWriteLock();
          }
        }

        Array array;
        if( !attributes.TryGetValue( attrType, out array ) ) {
          // The attributes are read while only the upgradeable lock is held; the write lock is
          // taken just to store the result.
          array = UpdateDirectory< T >( propertyInfo );
          lock2.EnterWriteLock();
          try {
            attributes[ attrType ] = array;
          }
          finally {
            lock2.ExitWriteLock();
          }
        }
        // Stored arrays come from UpdateDirectory as T[], so this cast matches the attribute type
        // used as the key.
        return array as T[];
      }
      finally {
        lock2.ExitUpgradeableReadLock();
      }
    }

    private static T[] UpdateDirectory< T >( PropertyInfo e ) where T : Attribute {
      // Inherited attributes are not included, because inherit is false.
      return e.GetCustomAttributes( typeof( T ), false ).Cast< T >().ToArray();
    }
  }
}
