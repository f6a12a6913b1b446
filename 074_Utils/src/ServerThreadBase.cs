using System.Threading;

namespace PRIRORA.UtilsLib
{
  /// <summary>
  /// Base for a server that does its work on a dedicated thread.
  /// </summary>
  public abstract class ServerThreadBase
  {
    /// <summary>
    /// Non-null implies thread has been started.
    /// </summary>
    Thread _thread;

    /// <summary>
    /// Body of the server thread.
    /// </summary>
    protected abstract void ThreadMain();

    /// <summary>
    /// Signal to have the server thread exit.
    /// </summary>
    readonly ManualResetEvent _exiting = new ManualResetEvent( false );

    /// <summary>
    /// Signal to have the server thread exit.
    /// </summary>
    protected ManualResetEvent ExitSignal => _exiting;


    /// <summary>
    /// True if the thread exists and is alive. The null test comes first so that
    /// IsAlive is only read when there is a thread.
    /// </summary>
    public bool IsThreadRunning => _thread != null && _thread.IsAlive;


    /// <summary>
    /// Client needs to remember to call this to avoid having the process hang at shutdown.
    /// Signals the thread to exit and waits up to 2000 ms for it.
    /// </summary>
    public virtual void Shutdown()
    {
      if ( IsThreadRunning )
      {
        // The event is never reset, so ExitSignal stays set after shutdown.
        _exiting.Set(); 

        // Join returns after 2000 ms even if the thread is still running. _thread is cleared
        // either way, so IsThreadRunning then reads false.
        _thread.Join( 2000 );
        _thread = null;
      }
    }
  }
}
