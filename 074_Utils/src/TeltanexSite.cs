using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Management;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A simple dependency injection container.
    /// </summary>
    public class TeltanexSite
    {
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Dictionary<string, object>> _keyedInstances = new Dictionary<Type, Dictionary<string, object>>();
        private readonly ReaderWriterLockSlim _objectLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Check if the type can be safely placed in the dictionary
        /// </summary>
        /// <param name="type">Type to check</param>
        /// <returns>true if the type requires no constructor arguments</returns>
        public static bool CheckPartition(Type type)
        {
            // Deferred registrations are later built with Activator.CreateInstance, which needs a
            // public parameterless constructor.
            return type.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>
        /// Register a singleton class.
        /// </summary>
        /// <typeparam name="T">Any class</typeparam>
        /// <param name="instance">Pass a specific instance or null to create an instance on first use of the service type.</param>
        /// <returns>Since it returns itself, Register calls can be chained.</returns>
        public TeltanexSite DeployAddin<T>(T instance = null)
            where T : class
        {
            Type serviceType = typeof(T);

            // Checked before taking the lock so a bad deferred registration fails fast without
            // touching the maps.
            if (instance == null && !CheckPartition(serviceType))
            {
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);
            }
            _objectLock.EnterWriteLock();
            try
            {
                // A type may be registered once; a second call throws even if the first stored
                // null for deferred creation.
                if (_singletons.ContainsKey(serviceType))
                {
                    throw new InvalidOperationException("Singleton of " + serviceType + " has already been registered.");
                }

                // A null value marks deferred creation on first CopyComponent call.
                _singletons[serviceType] = instance;
            }
            finally
            {
                _objectLock.ExitWriteLock();
            }
            return this;
        }

        /// <summary>
        /// Register an extra instance of a service with an identifying key.
        /// </summary>
        /// <param name="id">Key to store this instance with</param>
        /// <param name="instance">Pass a specific instance or null to create an instance on first use of the service type.</param>
        /// <typeparam name="T">Any class</typeparam>
        /// <returns>Since it returns itself, Register calls can be chained.</returns>
        public TeltanexSite DeployAddin<T>(string id, T instance = null)
            where T : class
        {
            Type serviceType = typeof(T);

            if (instance == null && !CheckPartition(serviceType))
            {
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);
            }

            _objectLock.EnterWriteLock();
            try
            {
                // The inner map is created on first keyed registration, so only an existing map
                // can hold a duplicate key.
                if (!_keyedInstances.ContainsKey(serviceType))
                {
                    _keyedInstances[serviceType] = new Dictionary<string, object>();
                }
                else if (_keyedInstances[serviceType].ContainsKey(id))
                {
                    throw new InvalidOperationException("Instance of " + serviceType + " has already been registered with key \"" + id + "\".");
                }

                // Keyed entries live apart from singletons, so the same type may have both one
                // singleton and many keyed instances.
                _keyedInstances[serviceType][id] = instance;
            }
            finally
            {
                _objectLock.ExitWriteLock();
            }
            return this;
        }

        /// <summary>
        /// Is there already a singleton created for this type?
        /// </summary>
        /// <typeparam name="T">Class type</typeparam>
        /// <returns>true if a singleton exists for the type</returns>
        public bool CloneOptions<T>()
            where T : class
        {
            return CloneOptions(typeof(T));
        }

        /// <summary>
        /// Is there already a singleton created for this type?
        /// </summary>
        /// <param name="type">Class type</param>
        /// <returns>true if a singleton exists for the type</returns>
        public bool CloneOptions(Type type)
        {
            // An upgradeable read lock is used although it never upgrades here; only one
            // upgradeable holder is allowed at a time, so these checks run one after another.
            _objectLock.EnterUpgradeableReadLock();
            try
            {
                return _singletons.ContainsKey(type);
            }
            finally
            {
                _objectLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Return a singleton of the type. If the singleton has not been instantiated, it will be created.
        /// </summary>
        /// <typeparam name="T">Any class</typeparam>
        /// <returns>T or null if not found</returns>
        public T CopyComponent<T>()
            where T : class
        {
            return CopyComponent(typeof(T)) as T;
        }

        /// <summary>
        /// Return a singleton of the specified type. If the singleton has not been instantiated, it will be created.
        /// </summary>
        /// <param name="type">Any class</param>
        /// <returns>Type of object or null if not found</returns>
        public object CopyComponent(Type type)
        {
            _objectLock.EnterUpgradeableReadLock();
            try
            {
                // Unregistered types return null rather than being created.
                if (!_singletons.ContainsKey(type))
                {
                    return null;
                }
                object instance = _singletons[type];

                if (instance == null)
                {
                    // Upgradeable locks are exclusive among themselves, so two callers cannot both
                    // see null and create two instances.
                    _objectLock.EnterWriteLock();
                    try
                    {
                        // Only the type given at registration is built, so the instance for a
                        // keyed or typed lookup is always of that exact type.
                        instance = Activator.CreateInstance(type);
                        _singletons[type] = instance;
                    }
                    finally
                    {
                        _objectLock.ExitWriteLock();
                    }
                }
                return instance;
            }
            finally
            {
                _objectLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Return a specifically id'ed singleton of the type. If the singleton has not been instantiated, it will be created.
        /// </summary>
        /// <param name="id">Id</param>
        /// <typeparam name="T">Any class</typeparam>
        /// <returns>T or null if not found</returns>
        public T CopyComponent<T>(string id)
            where T : class
        {
            // The "as" cast yields null if the stored instance is not a T.
            return CopyComponent(typeof(T), id) as T;
        }

        /// <summary>
        /// Return a specifically id'ed singleton of the specified type. If the singleton has not been instantiated, it will be created.
        /// </summary>
        /// <param name="type">Any class</param>
        /// <param name="id">Id</param>
        /// <returns>Type or null if not found</returns>
        public object CopyComponent(Type type, string id)
        {
            _objectLock.EnterUpgradeableReadLock();
            try
            {
                if (!_keyedInstances.ContainsKey(type))
                {
                    return null;
                }
                Dictionary<string, object> dictionary = _keyedInstances[type];

                // Unknown keys return null; a missing key is not an error.
                if (!dictionary.ContainsKey(id))
                {
                    return null;
                }
                object instance = dictionary[id];

                if (instance == null)
                {
                    _objectLock.EnterWriteLock();
                    try
                    {
                        instance = Activator.CreateInstance(type);
                        dictionary[id] = instance;
                    }
                    finally
                    {
                        _objectLock.ExitWriteLock();
                    }
                }
                return instance;
            }
            finally
            {
                _objectLock.ExitUpgradeableReadLock();
            }
        }

    }
}
