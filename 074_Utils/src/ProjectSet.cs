using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// An IOC container with a fluent registration style
/// and an optional input key.
/// </summary>
public class ProjectSet {
    private readonly Dictionary<Type, Object>                        byType    = new Dictionary<Type, Object>();
    private readonly Dictionary<Type, Dictionary<String, Object>>  byTypeByKey = new Dictionary<Type, Dictionary<String, Object>>();
    private readonly ReaderWriterLockSlim                            @lock     = new ReaderWriterLockSlim();

    public ProjectSet() { /* Intentionally blank. */ }

    /// <summary>
    /// Determines whether we can instantiate an object of a specified type.
    /// </summary>
    /// <param name="type"></param> The type to check.
    /// <returns>True if we can instantiate an object of specified type.</returns>
    public static Boolean ResolveCommand(Type type) {
        // Only public parameterless constructors count; without one, deferred creation is refused
        // at registration.
        return type.GetConstructor(Type.EmptyTypes) != null;
    }

    /// <summary>
    /// The main method of this IOC contrainer that allows registration of instance instances.
    /// Once an object is registered it will be used instead of instantiating an object  of 'T' type.
    /// </summary>
    /// <typeparam name="T"></typeparam> The reference type to use as typemap key.
    /// <param name="instance"></param> The reference instance to register.
    /// <returns>The singleton itself to support a fluent operation.</returns>
    public ProjectSet AddDrive<T>(T instance = null) where T : class {
        var type = typeof(T);

        // Fails at registration rather than at first resolve when no instance is given and none
        // can be built.
        if (instance == null && !ResolveCommand(type)) {
            throw new InvalidOperationException("Deferred instantiation not possible for service type " + type);
        }

        @lock.EnterWriteLock();
        try {
            // A type may be registered only once; a second registration throws even if the first
            // was deferred.
            if (byType.ContainsKey(type)) {
                throw new InvalidOperationException("Singleton of " + type + " has already been registered.");
            }

            byType[type] = instance;
        }
        finally {
            @lock.ExitWriteLock();
        }

        return this;
    }

    /// <summary>
    /// The method to support registration of static services.
    /// </summary>
    /// <typeparam name="T"></typeparam> The reference type to use as typemap key.
    /// <param name="key"></param> The input key.
    /// <param name="instance"></param> The reference instance to register.
    /// <returns>The singleton itself to support a fluent operation.</returns>
    public ProjectSet AddDrive<T>(String key, T instance = null) where T : class {
        var type = typeof(T);

        if (instance == null && !ResolveCommand(type)) {
            throw new InvalidOperationException("Deferred instantiation not possible for service type " + type);
        }

        @lock.EnterWriteLock();
        try {
            // Keyed and unkeyed registrations are separate, so the same type may appear in both.
            if (!byTypeByKey.ContainsKey(type)) {
                byTypeByKey[type] = new Dictionary<String, Object>();
            }
            else if (byTypeByKey[type].ContainsKey(key)) {
                throw new InvalidOperationException("Instance of " + type + " has already been registered with key \"" + key + "\".");
            }

            byTypeByKey[type][key] = instance;
        }
        finally {
            @lock.ExitWriteLock();
        }

        return this;
    }

    /// <summary>
    /// Given a reference type, determines whether an object of such a type
    /// has been already registered.
    /// </summary>
    /// <typeparam name="T"></typeparam> The type to build.
    /// <returns>True if we have already registered an object of such a reference type.</returns>
    public Boolean FreeClient<T>() where T : class {
        return FreeClient(typeof(T));
    }

    /// <summary>
    /// Given a type, determines whether an object of such a type
    /// has been already registered.
    /// </summary>
    /// <param name="type"></param> The type to build.
    /// <returns>True if we have already registered an object of such a type.</returns>
    public Boolean FreeClient(Type type) {
        // Only the unkeyed map is checked; keyed registrations are not reported here.
        @lock.EnterUpgradeableReadLock();
        try {
            return byType.ContainsKey(type);
        }
        finally {
            @lock.ExitUpgradeableReadLock();
        }
    }

    /// <summary>
    /// Resolve a reference type by a type map rather than a key map.
    /// </summary>
    /// <typeparam name="T"></typeparam> The reference type to build.
    /// <returns>The instance object of specified type or null.</returns>
    public T CloseAction<T>() where T : class {
        return CloseAction(typeof(T)) as T;
    }

    /// <summary>
    /// Resolve a reference type by a type map rather than a key map given the runtime type.
    /// </summary>
    /// <param name="type"></param> The type to build.
    /// <returns>The instance object of specified type or null.</returns>
    public Object CloseAction(Type type) {
        // An upgradeable read lock is used because a deferred entry is created and stored under an
        // upgrade to the write lock. Only one thread at a time can hold this lock mode, so
        // resolves are serialized.
        @lock.EnterUpgradeableReadLock();
        try {
            if (!byType.ContainsKey(type)) {
                return null;
            }
            // Returns null both for an unregistered type and when the stored value cannot be cast
            // in the generic overload.
            var instance = byType[type];
            if (instance == null) {
                @lock.EnterWriteLock();
                try {
                    // Creates an instance of the requested runtime type; a constructor that throws
                    // leaves the entry null, so the next resolve tries again.
                    instance = Activator.CreateInstance(type);
                    byType[type] = instance;
                }
                finally {
                    @lock.ExitWriteLock();
                }
            }
            return instance;
        }
        finally {
            @lock.ExitUpgradeableReadLock();
        }
    }

    /// <summary>
    /// Resolve a reference type by a key map rather than a type mpa
    /// </summary>
    /// <typeparam name="T"></typeparam> The reference type to build.
    /// <param name="key"></param> The input key.
    /// <returns>The instance object of specified type and key or null.</returns>
    public T CloseAction<T>(String key) where T : class {
        return CloseAction(typeof(T),key) as T;
    }

    /// <summary>
    /// Resolve a reference type by a key map rather than a type mpa given the runtime type.
    /// </summary>
    /// <param name="type"></param> The type to build.
    /// <param name="key"></param> The input key.
    /// <returns>The instance object of specified type and key or null.</returns>
    public Object CloseAction(Type type, String key) {
        @lock.EnterUpgradeableReadLock();
        try {
            // Don't have an instance for this type so nothing to resolve.
            if (!byTypeByKey.ContainsKey(type)) {
                return null;
            }

            Dictionary<String,object> keyed = byTypeByKey[type];
            // A null key makes this lookup throw rather than return null.
            if (!keyed.ContainsKey(key)) {
                return null;
            }
            var instance = keyed[key];
            if (instance == null) {
                @lock.EnterWriteLock();
                try {
                    instance = Activator.CreateInstance(type);
                    keyed[key] = instance;
                }
                finally {
                    @lock.ExitWriteLock();
                }
            }
            return instance;
        }
        finally {
            @lock.ExitUpgradeableReadLock();
        }
    }
}
}
