namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Reflection;
	using System.Threading;

	/// <summary>
	/// Provides convinence methods to register and lookup container creation functions.
	/// </summary>
	public class Container
	{
		/// <summary>
		/// Container of singleton instances.
		/// </summary>
		private readonly Dictionary<Type, object> singletons;

		/// <summary>
		/// Container of keyed instances.
		/// </summary>
		private readonly Dictionary<Type, Dictionary<string, object>> keyedInstances;

		/// <summary>
		/// Synchronizes regular access to the container.
		/// </summary>
		private readonly ReaderWriterLockSlim syncLock;

		public Container()
		{
			this.singletons = new Dictionary<Type, object>();
			this.keyedInstances = new Dictionary<Type, Dictionary<string, object>>();
			this.syncLock = new ReaderWriterLockSlim();
		}

		/// <summary>
		/// Answers whether the specified type has a public parameterless constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static bool HasDefaultConstructor(Type type)
		{
			return type.GetConstructor(Type.EmptyTypes) != null;
		}

		/// <summary>
		/// Registers a singleton instance, optionally instantiating it.
		/// </summary>
		/// <typeparam name="T">Type of the singleton instance to register.</typeparam>
		/// <param name="instance">Instance to register or null to indicate the instance should be instantiated upon first requested</param>
		/// <returns>modified delegate registry.</returns>
		public Container Register<T>(T instance = null) where T : class
		{
			Type type = typeof(T);

			if (instance == null && !HasDefaultConstructor(type))
			{
				throw new InvalidOperationException("Deferred instantiation not possible for service type " + type);
			}

			this.syncLock.EnterWriteLock();
			try
			{
				// Duplicate registration throws instead of replacing, so the first instance stays
				// in place.
				if (this.singletons.ContainsKey(type))
				{
					throw new InvalidOperationException("Singleton of " + type + " has already been registered.");
				}

				// A null value stands for not yet created; Get builds it on first request with
				// the parameterless constructor.
				this.singletons[type] = instance;
			}
			finally
			{
				this.syncLock.ExitWriteLock();
			}

			return this;
		}

		/// <summary>
		/// Registers a keyed instance, optionally instantiating it.
		/// </summary>
		/// <typeparam name="T">Type of the singleton instance to register.</typeparam>
		/// <param name="key">The key used to distinguish instances of the same type.</param>
		/// <param name="instance">Instance to register or null to indicate the instance should be instantiated upon first requested.</param>
		/// <returns>modified delegate registry.</returns>
		public Container Register<T>(string key, T instance = null) where T : class
		{
			var type = typeof(T);

			// Same rule as the singleton overload: a null instance needs a public parameterless
			// constructor.
			if (instance == null && !HasDefaultConstructor(type))
			{
				throw new InvalidOperationException("Deferred instantiation not possible for service type " + type);
			}

			this.syncLock.EnterWriteLock();
			try
			{
				if (!this.keyedInstances.ContainsKey(type))
				{
					this.keyedInstances[type] = new Dictionary<string, object>();
				}
				else if (this.keyedInstances[type].ContainsKey(key))
				{
					throw new InvalidOperationException("Instance of " + type + " has already been registered with key \"" + key + "\".");
				}

				this.keyedInstances[type][key] = instance;
			}
			finally
			{
				this.syncLock.ExitWriteLock();
			}

			return this;
		}

		/// <summary>
		/// Tries to detect the existance of a service. Does not create the service.
		/// </summary>
		/// <typeparam name="T">Type of singleton to look for.</typeparam>
		/// <returns>Wether it finds the singleton or not.</returns>
		public bool Contains<T>() where T : class
		{
			return this.Contains(typeof(T));
		}

		/// <summary>
		/// Tries to detect the existance of a service. Does not create the service.
		/// </summary>
		/// <param name="type">Type of singleton to look for.</param>
		/// <returns>Wether it finds the singleton or not.</returns>
		public bool Contains(Type type)
		{
			// Only an upgradeable read lock is taken, and only one thread can hold one at a time,
			// so lookups are serialized here.
			this.syncLock.EnterUpgradeableReadLock();
			try
			{
				return this.singletons.ContainsKey(type);
			}
			finally
			{
				this.syncLock.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Returns an instance of type <typeparamref name="T"/>
		/// </summary>
		/// <typeparam name="T">The service that should be returned</typeparam>
		/// <returns>The service</returns>
		public T Get<T>() where T : class
		{
			return this.Get(typeof(T)) as T;
		}

		/// <summary>
		/// Returns an instance of type <paramref name="type"/>
		/// </summary>
		/// <param name="type">The service type that should be returned.</param>
		/// <returns>The service</returns>
		public object Get(Type type)
		{
			// Upgradeable mode is needed because lazy creation must later enter the write lock
			// from inside this one.
			this.syncLock.EnterUpgradeableReadLock();
			try
			{
				if (!this.singletons.ContainsKey(type))
				{
					// Unregistered types return null instead of throwing.
					return null;
				}

				var instance = this.singletons[type];

				if (instance == null)
				{
					this.syncLock.EnterWriteLock();
					try
					{
						// Creation runs under the write lock, so two callers never build two
						// instances for the same type.
						instance = Activator.CreateInstance(type);
						this.singletons[type] = instance;
					}
					finally
					{
						this.syncLock.ExitWriteLock();
					}
				}

				return instance;
			}
			finally
			{
				this.syncLock.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Returns an instance of type <typeparamref name="T"/> with key <paramref name="key"/>.
		/// </summary>
		/// <typeparam name="T">The service that should be returned</typeparam>
		/// <param name="key">The key used to distinguish instances of the same type.</param>
		/// <returns>The service</returns>
		public T Get<T>(string key) where T : class
		{
			return this.Get(typeof(T), key) as T;
		}

		/// <summary>
		/// Returns an instance of type <paramref name="type"/> with key <paramref name="key"/>.
		/// </summary>
		/// <param name="type">The service type that should be returned.</param>
		/// <param name="key">The key used to distinguish instances of the same type.</param>
		/// <returns>The service</returns>
		public object Get(Type type, string key)
		{
			this.syncLock.EnterUpgradeableReadLock();
			try
			{
				if (!this.keyedInstances.ContainsKey(type))
				{
					return null;
				}

				var instances = this.keyedInstances[type];

				// A key registered under another type is not found; keys are scoped by type.
				if (!instances.ContainsKey(key))
				{
					return null;
				}

				var instance = instances[key];

				if (instance == null)
				{
					this.syncLock.EnterWriteLock();
					try
					{
						instance = Activator.CreateInstance(type);
						instances[key] = instance;
					}
					finally
					{
						this.syncLock.ExitWriteLock();
					}
				}

				return instance;
			}
			finally
			{
				this.syncLock.ExitUpgradeableReadLock();
			}
		}
	}
}
