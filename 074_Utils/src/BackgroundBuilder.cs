using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
  /// <summary>
  /// This abstract base class builds a work product on a background task
  /// and raises an event when it is done.
  /// </summary>
  /// <typeparam name="TResult"> This is the type of result of the background method running on the Task </typeparam>
  public abstract class BackgroundBuilder<TResult> : StubInfoServerLayout
  {
    /// <summary>
    /// The running build task.
    /// </summary>
    Task<TResult> _handler;


    /// <summary>
    /// Used to cancel the build task.
    /// </summary>
    CancellationTokenSource _cancelSource;


    /// <summary>
    /// Set once the object has been cleaned up.
    /// </summary>
    volatile bool _hasCompleted;


    /// <summary>
    /// Raised on the task's thread when the work product has been built.
    /// </summary>
    public event EventHandler WorkProductProduced;


    /// <summary>
    /// Build the work product. Runs on the background task.
    /// </summary>
    protected abstract TResult BuildWorkProduct();


    /// <summary>
    /// Constructor.
    /// </summary>
    protected BackgroundBuilder()
    {
      _cancelSource = new CancellationTokenSource();
    }



    /// <summary>
    /// Cancel source of the build task.
    /// </summary>
    protected CancellationTokenSource CancelSource => _cancelSource;

    /// <summary>
    /// Get the emitted result which results from the task.
    /// </summary>
    public TResult WorkResult { get; private set; }


    /// <summary>
    /// Create and start the background build task.
    /// </summary>
    public void StartBuild()
    {
      // Each call starts a new task and replaces _handler. The token only stops a task that has
      // not started yet, so a running BuildWorkProduct must check CancelSource.Token itself. After
      // ConnectProject(true) the source is null and this throws.
      _handler = Task.Factory.StartNew<TResult>( Build, CancelSource.Token );
    }



    /// <summary>
    /// The build task; its result is valid only when the task is complete.
    /// </summary>
    /// <returns></returns>
    public Task<TResult> GetTask() {	return _handler;
																								}

    /// <summary>
    /// Cancel the task.
    /// </summary>
    public void CancelBuild()
    {
      CancelSource.Cancel();
    }



    /// <summary>
    /// Raise the WorkProductProduced event.
    /// </summary>
    void OnWorkProductProduced()
    {
      // Copied to a local so a handler removed on another thread between the test and the call
      // cannot leave a null delegate.
      var eh = WorkProductProduced;
      eh?.Invoke(this, EventArgs.Empty );
    }

    /// <summary>
    /// Drop the event handlers, the task and the cancel source once.
    /// </summary>
    protected override void ConnectProject( bool disposing )
    {
      try
      {
        // Cleans up once, and only when disposing. The running task is not cancelled, and with the
        // handlers dropped a later finish raises no event.
        if ( !disposing || _hasCompleted )
          return;

        WorkProductProduced = null;

        _handler = null;
        _cancelSource?.Dispose();
        _cancelSource = null;

        _hasCompleted = true;
	    }
      finally
      {
        base.ConnectProject( disposing );
      }
    }

    /// <summary>
    /// Build the work product, store it and tell subscribers.
    /// </summary>
    TResult Build()
    {
      // Stored before the event so handlers can read WorkResult. If BuildWorkProduct throws, no
      // event is raised and the exception stays in the task.
      WorkResult = BuildWorkProduct();

      OnWorkProductProduced();

      return WorkResult;
    }
  }
}
