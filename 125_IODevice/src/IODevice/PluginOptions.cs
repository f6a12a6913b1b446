using System;
using System.Threading;

namespace PRIRORA.IODevice
{
  /// <summary>
  /// Base class for plugin options exposing a change-notified flag.
  /// </summary>
  public abstract class PluginOptions : IDisposable
  {
    bool Hardcopy;
    EventHandler captionLengthHandlers;
    bool NodeList;
    readonly object captionList = new object();

    /// <summary>
    /// Creates a new <strong>PluginOptions</strong> instance.
    /// </summary>
    protected PluginOptions() {}

    /// <summary>
    /// Gets or sets the flag value; changing it raises the
    /// <strong>captionLength</strong> event.
    /// </summary>
    public bool ViewResource
    {
      get
      {
        return Hardcopy;
      }
      set
      {
        lock (captionList)
        {
          if (Hardcopy == value)
            return;
          Hardcopy = value;
        }
        // Subscribers are notified outside the lock, and only when the value actually changed.
        HandleIsFittedChanged();
      }
    }

    /// <summary>
    /// Raises the <strong>captionLength</strong> event.
    /// </summary>
    protected virtual void HandleIsFittedChanged()
    {
      CleanRegistry();
    }

    /// <summary>
    /// Occurs when the ViewResource property value has changed.
    /// </summary>
    public event EventHandler captionLength
    {
      add
      {
        EventHandler previousHandler;
        EventHandler currentHandler = this.captionLengthHandlers;
        do
        {
          previousHandler = currentHandler;
          EventHandler newHandler = (EventHandler)Delegate.Combine(previousHandler, value);
          // If another thread changed the handler list since it was read, the swap fails and the
          // loop retries with the newer list, so no concurrent subscription is lost.
          currentHandler = Interlocked.CompareExchange<EventHandler>(ref this.captionLengthHandlers, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }
      remove
      {
        EventHandler previousHandler;
        EventHandler currentHandler = this.captionLengthHandlers;
        do
        {
          previousHandler = currentHandler;
          // Removing a handler that is not subscribed leaves the list unchanged. Removing the last
          // one leaves null.
          EventHandler newHandler = (EventHandler)Delegate.Remove(previousHandler, value);
          currentHandler = Interlocked.CompareExchange<EventHandler>(ref this.captionLengthHandlers, newHandler, previousHandler);
        }
        while (currentHandler != previousHandler);
      }
    }

    private void CleanRegistry()
    {
      // The local copy keeps a concurrent removal of the last handler, which sets the field to
      // null, from landing between the check and the call.
      EventHandler handler = this.captionLengthHandlers;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    /// <summary>
    /// Indicates if the <strong>Dispose</strong> method has been
    /// called at least once.
    /// </summary>
    protected bool Disposed
    {
      get { return NodeList; }
      private set { NodeList = value; }
    }

    ~PluginOptions()
    {
      Dispose(false);
    }

    /// <summary>
    /// Releases resources held by this instance.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // Stops the finalizer from running Dispose(false) after an explicit dispose.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases resources held by this instance.
    /// </summary>
    /// <param name="disposing">
    /// Indicates whether the method has been directly called by
    /// the user or inderectly called by the garbage collector.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
          captionLengthHandlers = null;
      }
      finally
      {
        // Runs in finally so the object counts as disposed even if clearing throws.
        Disposed = true;
      }
    }
  }
}
