/*
 * Keeps singletons per type and keyed instances per type and string key. Each is supplied at
 * registration or created on first Resolve through the public parameterless constructor, with a
 * stored null marking that deferred creation. One ReaderWriterLockSlim guards both maps: Register
 * takes the write lock, and Resolve takes an upgradeable read lock that upgrades only to store a
 * new instance. Unknown types or keys resolve to null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib
{
  public class ServiceLocator
  {
    private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
    private readonly Dictionary<Type, Dictionary<string, object>> keyedInstances = new Dictionary<Type, Dictionary<string, object>>();
    private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

    public static bool CanCreateInstance( Type type ) => type.GetConstructor(Type.EmptyTypes) != (ConstructorInfo) null;

    public T Register<T>( T instance = null) where T : class
    {
      Type type = typeof (T);
      // A null instance is accepted only when the type can be created later; e.g. a type whose
      // only constructor takes arguments must be registered with an instance.
      if ((object) instance == null && !ServiceLocator.CanCreateInstance(type))
        throw new InvalidOperationException("Deferred instantiation not possible for service type " + (object) type);
      this.rwLock.EnterWriteLock();
      try
      {
        if (this.singletons.ContainsKey(type))
          throw new InvalidOperationException("Singleton of " + (object) type + " has already been registered.");
        this.singletons[type] = (object) instance;
      }
      finally
      {
        this.rwLock.ExitWriteLock();
      }
      // Returns the argument, so a deferred registration returns null rather than the eventual
      // instance.
      return instance;
    }

    public T Register<T>( string key, T instance = null) where T : class
    {
      Type type = typeof (T);
      if ((object) instance == null && !ServiceLocator.CanCreateInstance(type))
        throw new InvalidOperationException("Deferred instantiation not possible for service type " + (object) type);
      this.rwLock.EnterWriteLock();
      try
      {
        // Duplicate keys throw only within one type; the same key may be registered for different
        // types.
        if (!this.keyedInstances.ContainsKey(type))
          this.keyedInstances[type] = new Dictionary<string, object>();
        else if (this.keyedInstances[type].ContainsKey(key))
          throw new InvalidOperationException("Instance of " + (object) type + " has already been registered with key \"" + key + "\".");
        this.keyedInstances[type][key] = (object) instance;
      }
      finally
      {
        this.rwLock.ExitWriteLock();
      }
      return instance;
    }

    public T Resolve<T>() where T : class => this.Resolve(typeof (T)) as T;

    public object Resolve( Type type )
    {
      // Only one thread at a time may hold the upgradeable lock, so two first Resolves of a
      // deferred type cannot both create it.
      this.rwLock.EnterUpgradeableReadLock();
      try
      {
        if (!this.singletons.ContainsKey(type))
          return (object) null;
        object instance = this.singletons[type];
        if (instance == null)
        {
          this.rwLock.EnterWriteLock();
          try
          {
            // If the constructor throws, the null marker stays and the next Resolve tries again;
            // the lock does not allow recursion, so a constructor that calls back into this
            // locator throws LockRecursionException.
            instance = Activator.CreateInstance(type);
            this.singletons[type] = instance;
          }
          finally
          {
            this.rwLock.ExitWriteLock();
          }
        }
        return instance;
      }
      finally
      {
        this.rwLock.ExitUpgradeableReadLock();
      }
    }

    public T Resolve<T>( string key) where T : class => this.Resolve(typeof (T), key) as T;

    public object Resolve( Type type, string key )
    {
      this.rwLock.EnterUpgradeableReadLock();
      try
      {
        if (!this.keyedInstances.ContainsKey(type))
          return (object) null;
        Dictionary<string, object> dictionary = this.keyedInstances[type];
        if (!dictionary.ContainsKey(key))
          return (object) null;
        object instance = dictionary[key];
        if (instance == null)
        {
          this.rwLock.EnterWriteLock();
          try
          {
            instance = Activator.CreateInstance(type);
            dictionary[key] = instance;
          }
          finally
          {
            this.rwLock.ExitWriteLock();
          }
        }
        return instance;
      }
      finally
      {
        this.rwLock.ExitUpgradeableReadLock();
      }
    }
  }
}
