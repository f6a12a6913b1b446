/*
 * Coalesces state updates per type and delivers the latest one to a callback on the UI thread.
 * Rebuild stores each state under its type with a message count, and posts ClientInvoker to the
 * dispatcher only when that count changes. ClientInvoker then delivers and removes the stored
 * entry if its count still matches the posted one. Callers already on the UI thread get the state
 * at once unless force is set. The dictionary lock guards the entries and the callback, which
 * Dispose clears.
 */
namespace UIFramework
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Threading;

  internal class ClientInvokerBuilder : IDisposable
  {
    public delegate void ClientInvokerDelegateType(Type stateType, int id, object state);
    #region Private data

    readonly Dictionary<Type, InvokerBuilderType> serializer;
    private ClientInvokerDelegateType invoker;
    private Action<Object,Object> builderDelegate;
    private bool isDisposed = false;
    private class InvokerBuilderType
    {
      public InvokerBuilderType(int id, Object state) { Id = id; State = state; }
      public int Id { get; private set; }
      public Object State { get; private set; }
    }
    #endregion

    /// <summary>
    /// Creates a builder that hands the latest state of each type to the UI thread.
    /// </summary>
    /// <param name="invoker">Delegate invoked with the latest state for a type.</param>
    public ClientInvokerBuilder(ClientInvokerDelegateType invoker, int initialCapacity = 2)
    {
      this.invoker = invoker;
      serializer = new Dictionary<Type, InvokerBuilderType>(initialCapacity);
      builderDelegate = new Action<Object, Object>(ClientInvoker);
    }

    #region Public fields

    private static readonly Dispatcher deploymentDispatcher = Application.Current.Dispatcher;
    /// <summary>
    /// Returns the Dispatcher for the UI Thread
    /// </summary>
    public static Dispatcher Dispatcher { get { return deploymentDispatcher; } }
    #endregion

    public bool Rebuild<T>(T state, int messageCount, bool force = false) where T : class
    {
      lock (serializer)
      {
        // After Dispose the invoker is null, so the call returns false and queues nothing.
        if (this.invoker == null)
          return false;

        if (!force)
        {
          // Already on the UI thread, the state is delivered at once and any pending entry for
          // its type is dropped, unless force asks for queuing.
          if (Dispatcher.CheckAccess())
          {
            serializer.Remove(typeof(T));
            this.invoker(typeof(T), messageCount, state);
            return true;
          }
        }

        // isChanged is true for a new type or a differing count; e.g. with stored Id 3 and
        // messageCount 3 the state is replaced but nothing is posted, since the call already
        // posted for 3 will pick up the newer state.
        bool isChanged = !serializer.ContainsKey(typeof(T)) || serializer[typeof(T)].Id != messageCount;
        serializer[typeof(T)] = new InvokerBuilderType(messageCount, state);

        if (isChanged)
        {
          deploymentDispatcher.BeginInvoke(this.builderDelegate, DispatcherPriority.Normal, typeof(T), messageCount);
        }
      }
      return true;
    }

    private void ClientInvoker(Object stateType, Object eVersionType)
    {
      Type mType = stateType as Type;
      int? messageCount = eVersionType as int?;
      lock (serializer)
      {
        InvokerBuilderType state;

        if (serializer.TryGetValue(mType, out state))
        {
          // A stale post is ignored, e.g. count 4 arriving after the entry was overwritten with
          // count 5; the post for 5 delivers that entry instead.
          if (messageCount != null && state != null && messageCount.Value == state.Id)
          {
            serializer.Remove(mType);
            if (invoker != null)
              invoker(mType, state.Id, state.State);
          }
        }
      }
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      if ((disposing) && (!isDisposed))
      {
        lock (serializer)
        {
          builderDelegate = null;
          invoker = null;
          serializer.Clear();
        }
        isDisposed = true;
      }

    }
    #endregion
  }
}
