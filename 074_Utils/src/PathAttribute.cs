/*
 * Keeps one instance per type, plus one instance per type and string key. Registration stores a
 * ready instance or null, and null means a lookup creates the instance through the type's
 * parameterless constructor on first request and stores it. A ReaderWriterLockSlim guards both
 * dictionaries: registration takes the write lock, lookups take the upgradeable read lock and
 * upgrade only to fill a deferred entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class PathAttribute
    {
        /// <summary>
        /// Maps each registered type to its instance, or to null while creation is deferred.
        /// </summary>
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        /// <summary>
        /// Per type, maps each key to its instance or null; the inner dictionary is made on the
        /// first keyed registration of that type.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, object>> _singletonOfKeys
            = new Dictionary<Type, Dictionary<string, object>>();
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        /// <summary>
        /// Finds only public parameterless instance constructors, so interfaces and abstract types
        /// fail and must be registered with an instance.
        /// </summary>
        public static bool HasDefaultCtor(Type type)
        {
            return type.GetConstructor(Type.EmptyTypes) != null;
        }

        public PathAttribute RegisterSingleton<T>(T instance = null)
            where T : class
        {
            Type interfaceType = typeof (T);

            // Checked before locking, so a type that could never be built is rejected at
            // registration rather than at first lookup.
            if (instance == null && !HasDefaultCtor(interfaceType))
            {
                throw new InvalidOperationException(
                    "Deferred instantiation not possible for service type " + interfaceType);
            }

            _lock.EnterWriteLock();
            try
            {
                // A second registration of the same type throws, even while the first is still
                // deferred.
                if (_singletons.ContainsKey(interfaceType))
                {
                    throw new InvalidOperationException("Singleton of " + interfaceType
                        + " has already been registered.");
                }
                _singletons[interfaceType] = instance;
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            return this;
        }

        public PathAttribute RegisterSingleton<T>(String key, T instance = null)
            where T : class
        {
            Type interfaceType = typeof (T);

            if (instance == null && !HasDefaultCtor(interfaceType))
            {
                throw new InvalidOperationException(
                    "Deferred instantiation not possible for service type " + interfaceType);
            }

            _lock.EnterWriteLock();
            try
            {
                // Keys are scoped per type, so one key may be reused under different types; a null
                // key makes the dictionary throw ArgumentNullException.
                if (!_singletonOfKeys.ContainsKey(interfaceType))
                {
                    _singletonOfKeys[interfaceType] = new Dictionary<string, object>();
                }
                else if (_singletonOfKeys[interfaceType].ContainsKey(key))
                {
                    throw new InvalidOperationException(
                        "Instance of " + interfaceType + " has already been registered with key \"" + key + "\".");
                }
                _singletonOfKeys[interfaceType][key] = instance;
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            return this;
        }

        public T GetService<T>() where T : class
        {
            // Looks up by the exact type T, so an instance registered under an interface is not
            // found by asking for its concrete class.
            return GetService(typeof (T)) as T;
        } // GetService

        public object GetService(Type serviceType)
        {
            // Only one thread at a time may hold upgradeable mode, so two callers can't both see a
            // null entry and create two instances.
            _lock.EnterUpgradeableReadLock();
            try
            {
                // Unregistered types give null rather than throwing; keyed registrations are not
                // searched here.
                if (!_singletons.ContainsKey(serviceType))
                {
                    return null;
                }

                object service = _singletons[serviceType];

                // a null service indicates deferred instantiation was requested,
                // so the instance is created on first use

                if (service == null)
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        // If the constructor throws, the exception propagates, the finally blocks
                        // release both locks and the entry stays null, so the next call tries
                        // again.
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
        } // GetService

        public T GetService<T>(String key) where T : class
        {
            return GetService(typeof (T), key) as T;
        } // GetService

        public object GetService(Type serviceType, String key)
        {
            _lock.EnterUpgradeableReadLock();
            try
            {
                // A missing type or a missing key both give null.
                if (!_singletonOfKeys.ContainsKey(serviceType))
                {
                    return null;
                }

                Dictionary<string, object> services = _singletonOfKeys[serviceType];

                if (!services.ContainsKey(key))
                {
                    return null;
                }

                object service = services[key];

                // a null service indicates deferred instantiation was requested,
                // so the instance is created on first use

                if (service == null)
                {
                    _lock.EnterWriteLock();
                    try
                    {
                        // Stored back into the same inner dictionary, so later calls with this key
                        // return this instance.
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
        } // GetService
    }
}
