/*
 * Caches reflection results behind two reader-writer locks: the public properties of each type,
 * and, for each property, its custom attributes of each requested attribute type. Each lookup
 * takes an upgradeable read lock and checks its dictionary. Only on a miss does it store the
 * reflected result under the write lock, so later calls get the same array.
 * PropertyAttributeExtensions keeps one shared cache and uses it to find the first attribute of a
 * type on a property, paired with that property's current value on an instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Linq;

namespace PRIRORA.UtilsLib {
	/// <summary>
	/// Caches a PropertyInfo instance and additional custom attribute information 
	/// for it.
	/// This class is thread-safe.
	/// </summary>
	public class PropertyAttributeCache {
		/// <summary>
		/// Only one thread at a time may hold the upgradeable mode, and every lookup uses it, so
		/// the miss check and the insert cannot interleave with another lookup.
		/// </summary>
		private readonly ReaderWriterLockSlim propertiesLock = new ReaderWriterLockSlim();
        private readonly Dictionary<Type, PropertyInfo[]> propertiesByType = new Dictionary<Type, PropertyInfo[]>();

        private readonly ReaderWriterLockSlim attributesLock = new ReaderWriterLockSlim();
		/// <summary>
		/// The outer key is the property and the inner key the attribute type. Each inner value is
		/// the TAttribute[] read for that type, which is why the cast on return succeeds.
		/// </summary>
		private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> attributesByProperty = new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

	    public IEnumerable<PropertyInfo>
                GetProperties(Type type) {
			propertiesLock.EnterUpgradeableReadLock();
			try {
			    PropertyInfo[] properties;
			    if (!propertiesByType.TryGetValue(type, out properties)) {
					propertiesLock.EnterWriteLock();
					try {
						// type.GetProperties() yields only public properties, both instance and
						// static; this one array is stored and handed to every later caller for
						// the type.
						propertiesByType[type] = properties = type.GetProperties( );
					}
					finally {
						propertiesLock.ExitWriteLock();
					}
				}
				return properties;
			}
			finally {
				propertiesLock.ExitUpgradeableReadLock();
			}
		}

		public IEnumerable<TAttribute> GetAttributes<TAttribute>(PropertyInfo property) where TAttribute : Attribute {
			Type attributeType = typeof (TAttribute);
			attributesLock.EnterUpgradeableReadLock ( );
			try {
            	Dictionary<Type, Array> attributesByType;
				if (!attributesByProperty.TryGetValue (property, out attributesByType)) {
					attributesLock.EnterWriteLock ( );
					try {
						TAttribute[]
                                                    attributes =
                                                        ReadAttributes<TAttribute>(property);
						// The first attribute type asked for on a property creates its inner
						// dictionary; later calls add other types to it.
						attributesByProperty[property] = new Dictionary<Type, Array> {{attributeType, attributes}};
						return attributes;
					}
					finally {
						attributesLock.ExitWriteLock ( );
					}
				}
				System.Array cached;
                if (!attributesByType.TryGetValue(attributeType, out     cached)) {
					// The attributes are read before the write lock is taken, while the
					// upgradeable lock still keeps other lookups out.
					cached = ReadAttributes<TAttribute>(property);
					attributesLock.EnterWriteLock ( );
					try {
                        attributesByType[attributeType] = cached;
					}
					finally {
						attributesLock.ExitWriteLock ( );
					}
				}
				return cached as TAttribute[];
			}
			finally {
				attributesLock.ExitUpgradeableReadLock ( );
			}
		}

	    private static TAttribute[]
	        ReadAttributes<TAttribute>(PropertyInfo property) where TAttribute : Attribute {
	        // Returns an empty array, not null, when the property has no attribute of that type.
	        return                                       property.
	                             GetCustomAttributes(typeof (TAttribute),
	                                                 false).Cast<TAttribute
	                                                           >
	                                 ().ToArray();
	    }
	}

	public static class PropertyAttributeExtensions {
		private static readonly PropertyAttributeCache cache = new PropertyAttributeCache();
		public static
            AspectAttributeAspectToken
                <TAttribute, TValue> GetAttributeValue
            <TAttribute, TValue>(this object instance, PropertyInfo property) where TAttribute : Attribute {
			// Only the first attribute is used; with none, the method returns null without reading
			// the property.
			TAttribute attribute =
                cache.GetAttributes<TAttribute>(property).             FirstOrDefault();
            if (attribute == null)
                return null;
              // GetValue runs the property getter on instance; a value that is not a TValue,
              // including null, becomes default(TValue) instead of throwing.
              object value = property.GetValue(instance, null);
            return new AspectAttributeAspectToken<TAttribute,
                               TValue>(attribute,
                                 value is TValue
                                     ? (TValue)value
                                     : default(TValue));
		}
	    private static bool HasAttribute<TAttribute, TValue>
	(AspectAttributeAspectToken<TAttribute, TValue> entry) where TAttribute : Attribute
	    {
			return entry.queryID != null;
		}

        private static
            bool
            IsValid
            <TAttribute, TValue>
            (AspectAttributeAspectToken<TAttribute, TValue> entry) where TAttribute : Attribute {
                    return
                        entry !=
                        null &&
                        entry.queryID !=
                        null;
		}
	}
}
