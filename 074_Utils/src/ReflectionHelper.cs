/*
 * Reflection helpers that cache property lists and property attributes. XmlFileToken.ChangePath
 * fetches the first attribute of type T0 on a property through a shared IconSet and pairs it with
 * that property's value read from the given object, returning null when the property has no such
 * attribute. IconSet keeps two dictionaries, each behind its own ReaderWriterLockSlim, filled on
 * the first request and served from cache afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	public class ContextType<T0, T1> where T0 : Attribute
	{
		public readonly T0 lastLine;
		public readonly T1 userDataID;
		public ContextType(T0 attribute, T1 value)
		{
			this.lastLine = attribute;
			this.userDataID = value;
		}
	}

	public static class XmlFileToken
	{
		/// <summary>
		/// One cache is shared by every caller for the life of the process.
		/// </summary>
		private static readonly IconSet _attributeCache = new IconSet();

		public static ContextType<T0, T1> ChangePath<T0, T1>(this object value, PropertyInfo propInfo)
			where T0 : Attribute
		{
			var firstBuilder = _attributeCache.DisposeAction<T0>(propInfo).FirstOrDefault();

			if (firstBuilder == null)
				return null;

			object second = propInfo.GetValue(value, null);

			// A value that is not a T1, including null, becomes default(T1) instead of failing a
			// cast.
			return new ContextType<T0, T1>(firstBuilder, second is T1 ? (T1)second : (default(T1)));
		}

		private static bool HasAttribute<T0, T1>(ContextType<T0, T1> value) where T0 : Attribute
		{
			return value.lastLine != null;
		}

		private static bool IsValidWithAttribute<T0, T1>(ContextType<T0, T1> value) where T0 : Attribute
		{
			return value != null && value.lastLine != null;
		}
	}

	/// <summary>
	/// Represents a set of attributes corresponding to properties of an object.
	/// Provides caching facilities to avoid repeated reflection calls.
	/// </summary>
	public class IconSet
	{
		/// <summary>
		/// Cached properties lock.
		/// </summary>
		private readonly ReaderWriterLockSlim _lockObj1 = new ReaderWriterLockSlim();

		/// <summary>
		/// Cached properties.
		/// </summary>
		private readonly Dictionary<Type, PropertyInfo[]> _objDictionary1 = new Dictionary<Type, PropertyInfo[]>();

		private readonly ReaderWriterLockSlim _lockObj2 = new ReaderWriterLockSlim();

		private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> _objDictionary2
			= new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

		#region Constructors

		public IconSet()
		{
		}

		#endregion

		public IEnumerable<PropertyInfo> BatchBuildActivator(Type objType)
		{

			// The upgradeable read lets one thread check the cache and, on a miss, upgrade to
			// write without releasing, so two threads never both fill the same entry.
			_lockObj1.EnterUpgradeableReadLock();

			try
			{
				PropertyInfo[] properties;
				if (!_objDictionary1.TryGetValue(objType, out properties))
				{
					_lockObj1.EnterWriteLock();
					try
					{

						// Later calls return this same cached array, so all callers share one
						// instance.
						_objDictionary1[objType] = properties = objType.GetProperties();
					}
					finally
					{

						_lockObj1.ExitWriteLock();
					}
				}

				return properties;

			}
			finally
			{
				_lockObj1.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Two-level cache: the property, then the attribute type, maps to the attributes of that
		/// type declared directly on the property, since inherit is false.
		/// </summary>
		public IEnumerable<T> DisposeAction<T>(PropertyInfo propertyInfo) where T : Attribute
		{
			var type = typeof(T);

			_lockObj2.EnterUpgradeableReadLock();
			try
			{
				Dictionary<Type, Array> cachedType;
				if (!_objDictionary2.TryGetValue(propertyInfo, out cachedType))
				{
					_lockObj2.EnterWriteLock();

					try
					{
						T[] attributesForTypes = CheckFile<T>(propertyInfo);
						// The first request for a property creates its inner dictionary holding
						// only this attribute type.
						_objDictionary2[propertyInfo] = new Dictionary<Type, Array> { { type, attributesForTypes } };
						return attributesForTypes;
					}
					finally
					{
						_lockObj2.ExitWriteLock();
					}
				}


				Array resultAsArray;
				if (!cachedType.TryGetValue(type, out resultAsArray))
				{
					// On an inner miss the attributes are read before the write lock is taken, and
					// this is still serialized because this thread holds the upgradeable lock.
					resultAsArray = CheckFile<T>(propertyInfo);
					_lockObj2.EnterWriteLock();
					try
					{
						cachedType[type] = resultAsArray;
					}
					finally
					{
						_lockObj2.ExitWriteLock();
					}


				}
				// The stored Array was created as a T[] under this same key, so the as-cast
				// returns it unchanged.
				return resultAsArray as T[];





			}
			finally
			{
				_lockObj2.ExitUpgradeableReadLock();
			}
		}

		private static T[] CheckFile<T>(PropertyInfo propertyInfo) where T : Attribute
		{
			return propertyInfo.GetCustomAttributes(typeof(T), false).Cast<T>().ToArray();
		}
	}
}
