using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
  /// <summary>
  /// This file is a base class which implements some synchronization and some code for sharing the display with local controllers.
  /// </summary>
  public abstract class SharedValueLegendTileBitmapDisplayControl : ValueLegendTileBitmapDisplayControl, IDisposable
  {
    #region Private variables
    /// <summary>
    /// One second after the last value, the legend is redrawn; a value arriving meanwhile pushes
    /// that back another second.
    /// </summary>
    private const int shortestMessageDelayExpiredTimeout = 1000;   // Only update at most once per second

    private readonly object displayLock;
    private Timer delayTimer;
    private bool ignoreOurDisplay;                              // Gagged by local controller
    private bool timingLoopInProgress;
    
    private SurfaceId? localNetworkSurfaceId = null;
    private bool preserveMidPointState;
    

    private static readonly SeverityTraceSource sharedDiagnostics = new SeverityTraceSource(@"SharedValueLegendTileBitmapDisplayControl");
    #endregion Private variables


    /// <summary>
    /// Constructor -- create the display lock and our timing loop
    /// </summary>
    protected SharedValueLegendTileBitmapDisplayControl(string name, AssignerRegularity regularity, int regular, int index, TileBitmapDisplay tileBitmapDisplay)
      : base(name, regularity, regular, index, tileBitmapDisplay)
    {
      NetworkConnectionManager.Instance.SurfaceIdChanged += UpdateLocalSurfaceId;
      UpdateLocalSurfaceId();

      delayTimer = new Timer(DisplayTimerExpiredCallback);

      displayLock = new object();
      ObserveRecentlyMovedState = true;
    }

    private void UpdateLocalSurfaceId(object sender = null, EventArgs e = null)
    {
      localNetworkSurfaceId = NetworkConnectionManager.Instance.GetSurfaceId();
    }

    /// <summary>
    /// If set, only values that were recently moved are displayed
    /// </summary>
    public bool ObserveRecentlyMovedState
    {
      get { return preserveMidPointState; }
      set { preserveMidPointState = value; }
    }

    /// <summary>
    /// Called when the display delay has expired.  Redraws the last legend, unless a local controller is touching.
    /// </summary>
    private void DisplayTimerExpiredCallback(object state)
    {
      try
      {
        ThreadManager.AddAndSetDebugName(@"DisplayTimerExpiredCallback");
        timingLoopInProgress = false;
        lock (displayLock)
        {
          // The lock keeps this redraw from running at the same time as one from
          // CheckAndDrawLegend.
          if (!ignoreOurDisplay && LastLegendPrepareEventArgs != null)
            DisplayLegend(LastLegendPrepareEventArgs);
        }
      }
      catch (Exception ex)
      {
        sharedDiagnostics.TraceEvent (TraceEventType.Error, 0, "DisplayTimerExpiredCallback failed with {0}", ex);
        // Errors are logged and swallowed unless the process is set to end on unhandled
        // exceptions, so a timer fault does not stop the display.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    /// <summary>
    /// Called when a legend needs to be displayed.  Determine when our messageDelay has expired and we can display.
    /// If we can display, drop through and call base; if not, the legend is displayed when the timer expires.
    /// </summary>
    /// <param name="args"></param>
    protected override void CheckAndDrawLegend(PrepareEventArgs args)
    {
      var touchedBy = args.TouchedBy;
      // TouchedBy holds surface ids; a match with our own surface means the local surface owns the
      // control, and our legend is held back.
      bool touchedByMyHost =  localNetworkSurfaceId != null && touchedBy != null &&
                  touchedBy.Contains((short)localNetworkSurfaceId);

      ignoreOurDisplay = touchedByMyHost;


      // If local network is touching, or remote display is delayed, don't display.  Else draw the legend.
      if (!ignoreOurDisplay && !timingLoopInProgress)
        lock (displayLock)
          base.CheckAndDrawLegend(args);
    }

    /// <summary>
    /// To be called when a value is received.
    /// </summary>
    /// <param name="valueDisplayStringGenerator"></param>
    /// <param name="args"></param>
    /// <param name="lastPrepareArgs"></param>
    /// <param name="recentlyMoved"></param>
    public override void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved)
    {
      // If only processing the recently moved values, and this value is not recently moved, don't process it
      if ((preserveMidPointState && !recentlyMoved) ||
            (valueDisplayStringGenerator == null || args == null))
      {
        return;
      }

      // Display the value
      base.DisplayValue(valueDisplayStringGenerator, args, lastPrepareArgs, true);

      // Start the timing loop
      timingLoopInProgress = true;
      // A period of -1 makes the timer fire once, not repeat.
      delayTimer.Change(shortestMessageDelayExpiredTimeout, -1);
    }

    /// <summary>
    /// Standard disposable pattern
    /// </summary>
    /// <param name="canDisposeManagedResources"></param>
    protected virtual void Dispose(bool canDisposeManagedResources)
    {
      if (canDisposeManagedResources)
      {
        // The SurfaceIdChanged handler is detached so the connection manager no longer holds this object.
        NetworkConnectionManager.Instance.SurfaceIdChanged -= UpdateLocalSurfaceId;
        delayTimer.Dispose();
      }
    }

    /// <summary>
    /// Standard disposable pattern
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
