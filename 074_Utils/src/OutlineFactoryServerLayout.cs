/*
 * Keeps one singleton per type and one instance per type and key, for later lookup. Registering
 * with no instance stores null, which is allowed only when the type has a public parameterless
 * constructor; the first lookup then creates the object and stores it. Lookups return null for
 * anything never registered. Registration takes the write lock; lookups take an upgradeable read
 * lock and upgrade only to create a deferred instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;


namespace PRIRORA.UtilsLib
{
  public class OutlineFactoryServerLayout
  {
    private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
    private readonly Dictionary<Type, Dictionary<string, object>> keyedInstances = new Dictionary<Type, Dictionary<string, object>>();
    private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();


    /// <summary>
    /// GetConstructor with Type.EmptyTypes finds only a public parameterless instance constructor;
    /// true means Activator.CreateInstance can build the type later.
    /// </summary>
    public static bool DeployIcon(Type type)
    {
      return type.GetConstructor(Type.EmptyTypes) != null;
    }


    /// <summary>
    /// Registers under typeof(T), not the instance's runtime type, so lookups must use T; a second
    /// registration for T throws, and returning this allows chained calls.
    /// </summary>
    public OutlineFactoryServerLayout PrintStub<T>(T instance = null)
      where T : class
    {
      Type serviceType = typeof (T);
      if (instance == null && !OutlineFactoryServerLayout.DeployIcon(serviceType))
        throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);

      this.rwLock.EnterWriteLock();
      try
      {
        if (this.singletons.ContainsKey(serviceType))
          throw new InvalidOperationException("Singleton of " + serviceType + " has already been registered.");
        this.singletons[serviceType] = instance;
      }
      finally
      {
        this.rwLock.ExitWriteLock();
      }
      return this;
    }


    public OutlineFactoryServerLayout PrintStub<T>(string key, T instance = null)
      where T : class
    {
      Type serviceType = typeof (T);
      if (instance == null && !OutlineFactoryServerLayout.DeployIcon(serviceType))
        throw new InvalidOperationException("Deferred instantiation not possible for service type " + serviceType);

      this.rwLock.EnterWriteLock();
      try
      {
        // A key may be reused under another type, since each type has its own key dictionary; a
        // duplicate key under the same type throws.
        if (!this.keyedInstances.ContainsKey(serviceType))
          this.keyedInstances[serviceType] = new Dictionary<string, object>();
        else if (this.keyedInstances[serviceType].ContainsKey(key))
          throw new InvalidOperationException("Instance of " + serviceType + " has already been registered with key \"" + key + "\".");

        this.keyedInstances[serviceType][key] = instance;
      }
      finally
      {
        this.rwLock.ExitWriteLock();
      }
      return this;
    }


    public T DisconnectAspect<T>()
      where T : class
    {
      return this.DisconnectAspect(typeof (T)) as T;
    }


    public object DisconnectAspect(Type serviceType)
    {
      // Only one thread at a time can hold the upgradeable lock, so lookups run one after another;
      // this also keeps two threads from both creating the same deferred instance.
      this.rwLock.EnterUpgradeableReadLock();
      try
      {
        if (!this.singletons.ContainsKey(serviceType))
          return null;

        object instance = this.singletons[serviceType];
        if (instance == null)
        {
          this.rwLock.EnterWriteLock();
          try
          {
            instance = Activator.CreateInstance(serviceType);
            this.singletons[serviceType] = instance;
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


    public T DisconnectAspect<T>(string key)
      where T : class
    {
      return this.DisconnectAspect(typeof (T), key) as T;
    }


    public object DisconnectAspect(Type serviceType, string key)
    {
      this.rwLock.EnterUpgradeableReadLock();
      try
      {
        if (!this.keyedInstances.ContainsKey(serviceType))
          return null;

        Dictionary<string, object> instances = this.keyedInstances[serviceType];
        if (!instances.ContainsKey(key))
          return null;

        object instance = instances[key];
        // Null here means creation was deferred at registration; the object is built from
        // serviceType and replaces the null, so later lookups return the same one.
        if (instance == null)
        {
          this.rwLock.EnterWriteLock();
          try
          {
            instance = Activator.CreateInstance(serviceType);
            instances[key] = instance;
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
