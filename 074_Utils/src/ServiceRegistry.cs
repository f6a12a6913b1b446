/*
 * Keeps services by type, either one per type or one per type and string key, guarded by a
 * reader-writer lock. Register stores the given instance, or null to mark the type for creation on
 * first request, and rejects duplicates. GetService looks up the entry and, when it holds null,
 * creates the object through its public parameterless constructor and stores it, so later calls
 * get the same object. Unregistered types and keys give null.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Threading;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     A container for services. Provides thread safe services for read operations requests (GetService),
    ///     while write operations wait until no requests are being processed.
    /// </summary>
    public class ServiceRegistry
    {
        #region Fields

        /// <summary>
        /// A null value means the type is registered but its instance has not been created yet.
        /// </summary>
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        /// <summary>
        /// Inner dictionaries are created on a type's first keyed registration; keys use the
        /// default string comparison, so they are case-sensitive.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, object>> _keyedServices =
            new Dictionary<Type, Dictionary<string, object>>();

        /// <summary>
        /// Register takes the write lock; GetService takes the upgradeable read lock and upgrades
        /// only to create a deferred instance. Only one thread at a time can hold the upgradeable
        /// mode, so GetService calls run one after another.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        #endregion

        #region Static methods

        //// Returns true if service implementations can be instantiated at will.
        public static bool CanCreateInstance(Type serviceType)

        {
            // Only a public parameterless instance constructor counts, the same kind
            // Activator.CreateInstance(Type) uses later.
            return serviceType.GetConstructor(Type.EmptyTypes) != null;
        }

        #endregion

        #region Registration

        //// Register a singleton type service. Deferred activation is not allowed if the isntance is supplied.
        public T Register<T>(T instance = null) where T : class
        {
            Type serviceType = typeof (T);

            // Checked before the lock is taken: a deferred registration needs a public
            // parameterless constructor. The method returns the given instance, so it returns null
            // when deferred.
            if (instance == null && !CanCreateInstance(serviceType))
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);

            _lock.EnterWriteLock();

            try

            {
                // A second registration of the same type throws, even when the first one was
                // deferred.
                if (_singletons.ContainsKey(serviceType))
                    throw new InvalidOperationException("Singleton of " + serviceType + " has already been registered.");

                _singletons[serviceType] = instance;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
            return instance;
        }

        //// Register a per-key (instance) service. Deferred activation is not allowed if the isntance is supplied.
        public T Register<T>(string key, T instance = null)
            where T : class
        {
            Type serviceType = typeof (T);

            if (instance == null && !CanCreateInstance(serviceType))
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);

            _lock.EnterWriteLock();

            try

            {
                // The duplicate check is needed only when the inner dictionary already exists; a
                // null key makes the dictionary throw ArgumentNullException.
                if (!_keyedServices.ContainsKey(serviceType))
                    _keyedServices[serviceType] = new Dictionary<string, object>();

                else if (_keyedServices[serviceType].ContainsKey(key))
                    throw new InvalidOperationException("Instance of " + serviceType + " has already been registered with key \"" +
                                                        key +
                                                        "\".");

                _keyedServices[serviceType][key] = instance;
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            return instance;
        }

        #endregion

        #region Service Retrieval

        //// Get the singleton of the service with the specified type. If the instance is not registered and deferred activation is possible it will be created.
        public T GetService<T>() where T : class
        {
            return GetService(typeof (T)) as T;
        }

        public object GetService(Type serviceType)

        {
            _lock.EnterUpgradeableReadLock();

            try

            {
                if (!_singletons.ContainsKey(serviceType))
                    return null;

                object service = _singletons[serviceType];

                // Deferred entry: the lock is upgraded to write, the instance is created and
                // stored. Example: after Register<Foo>(), the first GetService<Foo>() creates a
                // Foo and the second returns that same one.
                if (service == null)
                {
                    _lock.EnterWriteLock();

                    try

                    {
                        service = Activator.CreateInstance(serviceType);
                        _singletons[serviceType] = service;
                    }

                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }

                return service;
            }

            finally

            {
                _lock.ExitUpgradeableReadLock();
            }
        }

        //// Gets the service instance of the specified type and key.
        public T GetService<T>(string key) where T : class
        {
            return GetService(typeof (T), key) as T;
        }

        public object GetService(Type serviceType, string key)
        {
            _lock.EnterUpgradeableReadLock();

            try

            {
                if (!_keyedServices.ContainsKey(serviceType))
                    return null;

                Dictionary<string, object> services = _keyedServices[serviceType];

                // A type registered under other keys but not this one also gives null.
                if (!services.ContainsKey(key))
                    return null;

                object service = services[key];

                if (service == null)

                {
                    _lock.EnterWriteLock();


                    try

                    {
                        service = Activator.CreateInstance(serviceType);
                        services[key] = service;
                    }

                    finally

                    {
                        _lock.ExitWriteLock();
                    }
                }

                return service;
            }

            finally

            {
                _lock.ExitUpgradeableReadLock();
            }
        }

        #endregion
    }
}
