using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Simple service locator for dependency injection.
    /// </summary>
    public class IconType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IconType"/> class.
        /// </summary>
        public IconType()
        { }


        /// <summary>
        /// Checks to make sure the provided type has a default constructor.
        /// </summary>
        /// <param name="type">Type to check.</param>
        /// <returns>True if type has a default constructor; otherwise false.</returns>
        public static bool ListBuilder(Type type)
        {
            return type.GetConstructor(System.Type.EmptyTypes) != null;
        }

        /// <summary>
        /// Registers a singleton with the specified Service Type and no key.
        /// The instance may be null if the type has a default constructor.
        /// </summary>
        /// <typeparam name="T">Singleton type.</typeparam>
        /// <param name="instance">Singleton instance.</param>
        /// <returns>Current instance of DI.</returns>
        public IconType ChangeMemory<T>(T instance = null) where T : class
        {
            Type serviceType = typeof(T);
            // A null instance means the instance is created on first lookup, which needs a public
            // parameterless constructor. That is checked here at registration time.
            if (instance == null && !ListBuilder(serviceType))
            {
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);
            }

            serviceLock.EnterWriteLock();
            try
            {
                // A type can be registered only once without a key, even if the first instance was
                // null.
                if (services.ContainsKey(serviceType))
                {
                    throw new InvalidOperationException("Singleton of " + serviceType + " has already been registered.");
                }

                services[serviceType] = instance;
            }
            finally
            {
                serviceLock.ExitWriteLock();
            }
            return this;
        }

        /// <summary>
        /// Registers a singleton with the specified serviceType and key.
        /// </summary>
        /// <typeparam name="T">Singleton type.</typeparam>
        /// <param name="key">Singleton key.</param>
        /// <param name="instance">Singleton instance.</param>
        /// <returns>Current instance of DI.</returns>
        public IconType ChangeMemory<T>(string key, T instance = null) where T : class
        {
            Type serviceType = typeof(T);
            if (instance == null && !ListBuilder(serviceType))
            {
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);
            }

            serviceLock.EnterWriteLock();
            try
            {
                // The inner dictionary for a type is created on its first keyed registration. A
                // duplicate key for the same type throws.
                if (!keyedServices.ContainsKey(serviceType))
                {
                    keyedServices[serviceType] = new Dictionary<string, object>();
                }
                else if (keyedServices[serviceType].ContainsKey(key))
                {
                    throw new InvalidOperationException("Instance of " + serviceType + " has already been registered with key \"" + key + "\".");
                }

                keyedServices[serviceType][key] = instance;
            }
            finally
            {
                serviceLock.ExitWriteLock();
            }
            return this;
        }

        public bool AttachNetwork<T>() where T : class
        {
            return AttachNetwork(typeof(T));
        }

        public bool AttachNetwork(Type serviceType)
        {
            // An upgradeable read lock lets only one caller in at a time, so this check is
            // serialized with lookups.
            serviceLock.EnterUpgradeableReadLock();
            try
            {
                return services.ContainsKey(serviceType);
            }
            finally
            {
                serviceLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Retrieves a singleton by type without a key.
        /// Deferred instantiation: If the type is registered without an instance, this method will create a singleton instance of
        /// the specified type using reflection and store it in the services dictionary.
        /// </summary>
        /// <typeparam name="T">Singleton type to retrieve.</typeparam>
        /// <returns>Singleton instance with a matching type.</returns>
        public T OrderPackage<T>() where T : class
        {
            return OrderPackage(typeof(T)) as T;
        }

        public object OrderPackage(Type serviceType)
        {
            // The upgradeable lock lets the deferred instance be created under a write lock. Only
            // one thread holds it, so a type is never created twice.
            serviceLock.EnterUpgradeableReadLock();
            try
            {
                if (!services.ContainsKey(serviceType))
                {
                    // An unregistered type gives null, not an exception.
                    return null;
                }
                object instance = services[serviceType];
                if (instance == null)
                {
                    serviceLock.EnterWriteLock();
                    try
                    {
                        // The instance is created once and stored, so later calls return the same
                        // object. Constructor exceptions pass to the caller.
                        instance = Activator.CreateInstance(serviceType);
                        services[serviceType] = instance;
                    }
                    finally
                    {
                        serviceLock.ExitWriteLock();
                    }
                }
                return instance;
            }
            finally
            {
                serviceLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Retrieves a singleton by type and key.
        /// </summary>
        /// <typeparam name="T">Singleton type to retrieve.</typeparam>
        /// <param name="key">Required key associated with the singleton instance.</param>
        /// <returns>Singleton instance with a matching type and key.</returns>
        public T OrderPackage<T>(string key) where T : class
        {
            return OrderPackage(typeof(T), key) as T;
        }

        public object OrderPackage(Type serviceType, string key)
        {
            serviceLock.EnterUpgradeableReadLock();
            try
            {
                // Unknown types and unknown keys both give null.
                if (!keyedServices.ContainsKey(serviceType))
                {
                    return null;
                }

                Dictionary<string, object> instances = keyedServices[serviceType];
                if (!instances.ContainsKey(key))
                {
                    return null;
                }

                object instance = instances[key];
                if (instance == null)
                {
                    serviceLock.EnterWriteLock();
                    try
                    {
                        instance = Activator.CreateInstance(serviceType);
                        instances[key] = instance;
                    }
                    finally
                    {
                        serviceLock.ExitWriteLock();
                    }
                }
                return instance;
            }
            finally
            {
                serviceLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Singletons registered without a key, by type.
        /// </summary>
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        /// <summary>
        /// Singletons registered with a key, by type and key.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, object>> keyedServices = new Dictionary<Type, Dictionary<string, object>>();
        /// <summary>
        /// Same as lock, but more efficient.
        /// </summary>
        private readonly ReaderWriterLockSlim serviceLock = new ReaderWriterLockSlim();
    }
}
