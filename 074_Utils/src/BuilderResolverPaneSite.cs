/*
 * Caches reflection lookups: each type's public properties, and each property's attributes of a
 * requested type. Each cache has its own ReaderWriterLockSlim; callers check under an upgradeable
 * read lock and take the write lock only to add a missing entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Helps to quickly obtain information about attributes that aren't 
	/// easily accessed in release 2.0
	/// </summary>
	public class BuilderResolverPaneSite
	{
		public BuilderResolverPaneSite ( )
		{
		}

		private readonly ReaderWriterLockSlim propertiesLock
= new ReaderWriterLockSlim();
		private readonly
  Dictionary<Type, PropertyInfo[]>
 propertiesCache = new
  Dictionary<Type, PropertyInfo[]>();
		public IEnumerable<PropertyInfo> OrderDisk ( Type type )
		{
			// Only one thread can hold the upgradeable lock at a time, so this check-then-fill
			// cannot race with another filler.
			propertiesLock.EnterUpgradeableReadLock();
			try
			{
				PropertyInfo[] properties;
				if (!propertiesCache.TryGetValue(type, out properties))
				{
					propertiesLock.EnterWriteLock();
					try
					{
						propertiesCache[type] = properties
 = type.GetProperties();
					}
					finally
					{
						propertiesLock.ExitWriteLock();
					}
				}
				return properties;
			}
			finally
			{
				propertiesLock.ExitUpgradeableReadLock();
			}
		}

		private readonly ReaderWriterLockSlim attributesLock
 = new ReaderWriterLockSlim();
		private readonly Dictionary
<PropertyInfo, Dictionary<Type, Array>> attributesCache
 = new Dictionary
<PropertyInfo, Dictionary<Type, Array>>();
		public IEnumerable<TAttribute> RebuildStore
<TAttribute>(PropertyInfo property) where TAttribute : Attribute
		{
			var attributeType = typeof(TAttribute);
			attributesLock.EnterUpgradeableReadLock();
			try
			{
				Dictionary<Type, Array> byType;
				if  (!attributesCache.TryGetValue(property, out byType))
				{
					attributesLock.EnterWriteLock();
					try
					{
						// On the first lookup for this property, its inner map is created holding
						// only the requested attribute type.
						var found = ReadAttributes<TAttribute>(property);
						attributesCache[property]
 = new Dictionary<Type, Array>
{{ attributeType, found }};
						return found;
					}
					finally
					{
						attributesLock.ExitWriteLock();
					}
				}

				Array attributes;
				if  (!byType.TryGetValue(attributeType, out attributes))
				{
					// Attributes are read before the write lock is taken; other attribute types
					// cached for this property are kept.
					attributes = ReadAttributes<TAttribute>(property);
					attributesLock.EnterWriteLock();
					try
					{
						byType[attributeType] = attributes;
					}
					finally
					{
						attributesLock.ExitWriteLock();
					}
				}
				// Each stored array comes from ReadAttributes under its own attribute type, so
				// this cast does not yield null.
				return attributes as TAttribute[];
			}
			finally
			{
				attributesLock.ExitUpgradeableReadLock();
			}
		}

		private static TAttribute[] ReadAttributes
<TAttribute>( PropertyInfo property ) where TAttribute : Attribute
		{
			// Inherited attributes are left out because inherit is false; a missing attribute
			// gives an empty array.
			return ( from attribute in property.GetCustomAttributes (
				 typeof ( TAttribute ), false ).Cast<TAttribute>() select attribute ).ToArray();
		}
	}
}
