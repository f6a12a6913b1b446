using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class MenuItemDictionary
    {
        /// <summary>
        /// A dictionary to look up singleton services.
        /// </summary>
        private readonly Dictionary<Type, object> menuSingletons = new Dictionary<Type, object>();

        /// <summary>
        /// A dictionary of dictionaries to look up instances of services by name.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, object>> menuService = new Dictionary<Type, Dictionary<string, object>>();

        /// <summary>
        /// A read writer lock for thread safety.
        /// This is not a mutex for performance reasons, as per MSDN reader
        /// writer locks should perform better locking than a simple mutex
        /// in most cases.
        /// </summary>
        private readonly ReaderWriterLockSlim menuLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Initializes a new instance of the MenuItemDictionary class.
        /// </summary>
        public MenuItemDictionary()
        {
        }

        /// <summary>
        /// Returns true if a type can be instantiated without adding it
        /// to the dictionary first.
        /// </summary>
        /// <param name="type">The type to verify.</param>
        /// <returns>True if the type can be instantiated without adding.</returns>
        public static bool RegisterPath(Type type)
        {
            // Returns true only for a public parameterless constructor. An abstract type has none,
            // so it cannot be registered without an instance.
            return type.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>
        /// Registers the specified singleton instance. If no instance is provided
        /// and the type is concrete, then a singleton will be created on first
        /// request.
        /// </summary>
        /// <typeparam name="T">The type to represent the service.</typeparam>
        /// <param name="instance">
        /// An optional service instance. If null then an instance will be created
        /// on first request.
        /// </param>
        public MenuItemDictionary OrderStore<T>(T instance = null) where T : class
        {
            var type = typeof(T);
            // A null instance is allowed only when Activator can build the type later on first
            // request.
            if ((instance == null) && !RegisterPath(type))
            {
                throw new InvalidOperationException(
                    "Deferred instantiation not possible for service type " + type);
            }

            this.menuLock.EnterWriteLock();
            try
            {
                // A duplicate registration of the same type throws. A null placeholder counts as
                // registered.
                if (this.menuSingletons.ContainsKey(type))
                {
                    throw new InvalidOperationException("Singleton of " + type + " has already been registered.");
                }

                this.menuSingletons[type] = instance;
            }
            finally
            {
                this.menuLock.ExitWriteLock();
            }

            return this;
        }

        /// <summary>
        /// Registers the specified instance. If no instance is provided and the
        /// type is concrete, then an instance will be created on first request.
        /// </summary>
        /// <typeparam name="T">The type to represent the service.</typeparam>
        /// <param name="key">The key to identifying the service.</param>
        /// <param name="instance">
        /// An optional service instance. If null then an instance will be created
        /// on first request.
        /// </param>
        public MenuItemDictionary OrderStore<T>(string key, T instance = null) where T : class
        {
            var type = typeof(T);
            if ((instance == null) && !RegisterPath(type))
            {
                throw new InvalidOperationException(
                    "Deferred instantiation not possible for service type " + type);
            }

            this.menuLock.EnterWriteLock();
            try
            {
                // The inner dictionary is created on first use per type, and duplicate keys within
                // a type throw. A null key throws ArgumentNullException from Dictionary.
                if (!this.menuService.ContainsKey(type))
                {
                    this.menuService[type] = new Dictionary<string, object>();
                }
                else if (this.menuService[type].ContainsKey(key))
                {
                    throw new InvalidOperationException("Instance of " + type + " has already been registered with key \"" + key + "\".");
                }

                this.menuService[type][key] = instance;
            }
            finally
            {
                this.menuLock.ExitWriteLock();
            }

            return this;
        }

        /// <summary>
        /// Determine whether the specified type of service is available to be loaded,
        /// without causing the service to be instantiated.
        /// </summary>
        /// <typeparam name="T">The T of the service to test.</typeparam>
        /// <returns>True if the service exists, otherwise false.</returns>
        public bool SearchMenuItem<T>() where T : class
        {
            return this.SearchMenuItem(typeof(T));
        }

        /// <summary>
        /// Determine whether the specified type of service is available to be loaded,
        /// without causing the service to be instantiated.
        /// </summary>
        /// <param name="type">The type of service to test.</param>
        /// <returns>True if the service exists, otherwise false.</returns>
        public bool SearchMenuItem(Type type)
        {
            // An upgradeable read lock is held by only one thread at a time, so these lookups are
            // serialised with one another.
            this.menuLock.EnterUpgradeableReadLock();
            try
            {
                // Only singletons are checked here. A type registered solely under a key reports
                // false.
                return this.menuSingletons.ContainsKey(type);
            }
            finally
            {
                this.menuLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Gets the singleton instance of the service. If an instance was not registered and the
        /// type is concrete then an instance will be created first.  If an instance was not
        /// registered and the type is abstract then null will be returned.
        /// </summary>
        /// <typeparam name="T">The type of service to return.</typeparam>
        /// <returns>An instance of the service, or null if the service is not registered.</returns>
        public T HideActivity<T>() where T : class
        {
            return this.HideActivity(typeof(T)) as T;
        }

        /// <summary>
        /// Gets the singleton instance of the service. If an instance was not registered and the
        /// type is concrete then an instance will be created first.  If an instance was not
        /// registered and the type is abstract then null will be returned.
        /// </summary>
        /// <param name="type">The type of service to return.</param>
        /// <returns>An instance of the service, or null if the service is not registered.</returns>
        public object HideActivity(Type type)
        {
            this.menuLock.EnterUpgradeableReadLock();
            try
            {
                if (!this.menuSingletons.ContainsKey(type))
                {
                    return null;
                }

                var result = this.menuSingletons[type];
                // A null stored value marks a deferred instance. The upgradeable lock lets only
                // one thread get here, so exactly one instance is created and cached.
                if (result == null)
                {
                    this.menuLock.EnterWriteLock();
                    try
                    {
                        // If the constructor throws, the null placeholder stays in place and the
                        // next request tries again.
                        result = Activator.CreateInstance(type);
                        this.menuSingletons[type] = result;
                    }
                    finally
                    {
                        this.menuLock.ExitWriteLock();
                    }
                }

                return result;
            }
            finally
            {
                this.menuLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Gets the instance of the service registered against the specified service.
        /// If an instance was not registered and the type is concrete then an instance
        /// will be created first.  If an instance was not registered and the type is
        /// abstract then null will be returned.
        /// </summary>
        /// <typeparam name="T">The type of service to return.</typeparam>
        /// <param name="key">The key to identifying the service.</param>
        /// <returns>An instance of the service, or null if the service is not registered.</returns>
        public T HideActivity<T>(string key) where T : class
        {
            return this.HideActivity(typeof(T), key) as T;
        }

        /// <summary>
        /// Gets the instance of the service registered against the specified service.
        /// If an instance was not registered and the type is concrete then an instance
        /// will be created first.  If an instance was not registered and the type is
        /// abstract then null will be returned.
        /// </summary>
        /// <param name="type">The type of service to return.</param>
        /// <param name="key">The key to identifying the service.</param>
        /// <returns>An instance of the service, or null if the service is not registered.</returns>
        public object HideActivity(Type type, string key)
        {
            this.menuLock.EnterUpgradeableReadLock();
            try
            {
                if (!this.menuService.ContainsKey(type))
                {
                    return null;
                }

                var dict = this.menuService[type];
                if (!dict.ContainsKey(key))
                {
                    return null;
                }

                var result = dict[key];
                if (result == null)
                {
                    this.menuLock.EnterWriteLock();
                    try
                    {
                        // The instance is built from the requested type, not from T, and is cached
                        // under this key only.
                        result = Activator.CreateInstance(type);
                        dict[key] = result;
                    }
                    finally
                    {
                        this.menuLock.ExitWriteLock();
                    }
                }

                return result;
            }
            finally
            {
                this.menuLock.ExitUpgradeableReadLock();
            }
        }
    }
}
