using System;

namespace PRIRORA.DanteDotNet
{
  /// <summary>Holds an action together with a context object until disposed</summary>
  internal sealed class NodeSerializer : IDisposable
  {
    #region Private Fields

    private Action action;
    private Object  context;

    #endregion

    /// <summary>Initializes a new instance of the <see cref="NodeSerializer" /> class</summary>
    public NodeSerializer (Action action, Object context)
    {
      // The setters are private, so after construction these values change only when Dispose
      // clears them to null.
      Action  = action;
      Context = context;
    }

    #region Public Properties

    /// <summary>Gets the action</summary>
    public Action Action
    {
      get => action;
      private set => action = value;
    } // Action

    /// <summary>Gets the context object</summary>
    public Object Context
    {
      get => context;
      private set => context = value;
    } // Context

    #endregion

    #region IDisposable Members

    /// <inheritdoc />
    public void Dispose () =>
      ChangeMemory (true);

    /// <summary>Releases unmanaged and - optionally - managed resources</summary>
    /// <param name="disposing">
    ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release
    ///   only unmanaged resources
    /// </param>
    private void ChangeMemory (Boolean disposing)
    {
      // Only clears references; there is nothing unmanaged to release, so Dispose drops the action
      // and context and may be called more than once.
      if (disposing)
      {
        Action  = null;
        Context = null;
      }
    }

    #endregion
  }
}
