/*
 * Keeps one registered instance per type and any number of instances per type and string key, all
 * guarded by one reader-writer lock. Registering a null instance defers creation. The type must
 * then have a public parameterless constructor, and the first lookup creates the instance with
 * Activator.CreateInstance and stores it, so later lookups return that same object. Lookups of
 * entries that were never registered return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class AssistantSet
    {
        private readonly Dictionary<Type, object> _singleInstances = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Dictionary<string, object>> _keyedInstances = new Dictionary<Type, Dictionary<string, object>>();
        private readonly ReaderWriterLockSlim _rwlock = new ReaderWriterLockSlim();

        public AssistantSet()
        {
        }

        /// <summary>
        /// True when the type has a public parameterless constructor; GetConstructor with
        /// Type.EmptyTypes does not consider non-public constructors, so such types cannot be
        /// registered for deferred creation.
        /// </summary>
        public static bool ExitContext(Type t)
        {
            return t.GetConstructor(Type.EmptyTypes) != null;
        }

        public AssistantSet ClearComponent<T>(T instance = null) where T : class
        {
            Type t = typeof(T);

            // The constructor check runs before the lock is taken, so a failing registration
            // leaves both dictionaries unchanged.
            if (instance == null && !ExitContext(t))
            {
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + t);
            }

            this._rwlock.EnterWriteLock();

            try
            {
                // Registering the same type twice throws, even when the first registration is
                // still a deferred null.
                if (this._singleInstances.ContainsKey(t))
                {
                    throw new InvalidOperationException("Singleton of " + t + " has already been registered.");
                }

                this._singleInstances[t] = instance;
            }
            finally
            {
                this._rwlock.ExitWriteLock();
            }

            return this;
        }

        public AssistantSet ClearComponent<T>(string key, T instance = null) where T : class
        {
            Type t = typeof(T);

            if (instance == null && !ExitContext(t))
            {
                throw new InvalidOperationException("Deferred instantiation not possible for service type " + t);
            }

            this._rwlock.EnterWriteLock();

            try
            {
                // The inner dictionary is created on the first keyed registration of a type; a
                // repeated key under the same type throws, while the same key under another type
                // is allowed.
                if (!this._keyedInstances.ContainsKey(t))
                {
                    this._keyedInstances[t] = new Dictionary<string, object>();
                }
                else if (this._keyedInstances[t].ContainsKey(key))
                {
                    throw new InvalidOperationException("Instance of " + t + " has already been registered with key \"" + key + "\".");
                }

                this._keyedInstances[t][key] = instance;
            }
            finally
            {
                this._rwlock.ExitWriteLock();
            }

            return this;
        }

        public bool CloseDirectory<T>() where T : class
        {
            return this.CloseDirectory(typeof(T));
        }

        /// <summary>
        /// Only single-instance registrations are checked, so a type registered only with keys
        /// reports false here.
        /// </summary>
        public bool CloseDirectory(Type t)
        {
            this._rwlock.EnterUpgradeableReadLock();

            try
            {
                return this._singleInstances.ContainsKey(t);
            }
            finally
            {
                this._rwlock.ExitUpgradeableReadLock();
            }
        }

        public T ViewAction<T>() where T : class
        {
            return this.ViewAction(typeof(T)) as T;
        }

        public object ViewAction(Type t)
        {
            // An upgradeable read lock is used because it can be raised to a write lock below;
            // only one thread can hold it at a time, so two callers cannot both see null and
            // create two instances.
            this._rwlock.EnterUpgradeableReadLock();

            try
            {
                if (!this._singleInstances.ContainsKey(t))
                {
                    return null;
                }

                object o = this._singleInstances[t];

                // A stored null marks deferred creation; once this branch runs, the dictionary
                // holds the created object, so the constructor runs once per registration.
                if (o == null)
                {
                    this._rwlock.EnterWriteLock();

                    try
                    {
                        o = Activator.CreateInstance(t);
                        this._singleInstances[t] = o;
                    }
                    finally
                    {
                        this._rwlock.ExitWriteLock();
                    }
                }

                return o;
            }
            finally
            {
                this._rwlock.ExitUpgradeableReadLock();
            }
        }

        public T ViewAction<T>(string key) where T : class
        {
            return this.ViewAction(typeof(T), key) as T;
        }
        
        /// <summary>
        /// Uses the same lazy creation as the single-instance lookup, but the type and the key must
        /// both be registered; if either is missing, the result is null.
        /// </summary>
        public object ViewAction(Type t, string key)
        {
            this._rwlock.EnterUpgradeableReadLock();

            try
            {
                if (!this._keyedInstances.ContainsKey(t))
                {
                    return null;
                }

                Dictionary<string, object> subss = this._keyedInstances[t];

                if (!subss.ContainsKey(key))
                {
                    return null;
                }

                object o = subss[key];

                if (o == null)
                {
                    this._rwlock.EnterWriteLock();

                    try
                    {
                        o = Activator.CreateInstance(t);
                        subss[key] = o;
                    }
                    finally
                    {
                        this._rwlock.ExitWriteLock();
                    }
                }

                return o;
            }
            finally
            {
                this._rwlock.ExitUpgradeableReadLock();
            }
        }
    }
}
