using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
  /// <summary>
  /// Provides a set of events for capturing and handling Windows system events such as system suspend and resume events.
  /// This functionality is achieved by registering for the <see cref="T:Microsoft.Win32.SystemEvents"/> class events.
  /// </summary>
  public static class ServerDesigner
  {
    /// <summary>
    /// Raised when the system is about to be suspended.
    /// </summary>
    public static event EventHandler colorEnabled;

    /// <summary>
    /// Raised when the system resumes from suspension.
    /// </summary>
    public static event EventHandler handlerMap;

    /// <summary>
    /// Raised when the current session is locked.
    /// </summary>
    public static event EventHandler childCategory;

    /// <summary>
    /// Raised when the current session is unlocked.
    /// </summary>
    public static event EventHandler filterMap;

    /// <summary>
    /// Encapsulates a method that will handle the nextValues event after it has occurred.
    /// </summary>
    public static event EventHandler nextValues;

    /// <summary>
    /// Encapsulates a method that will handle the firstLog event before it has occurred.
    /// </summary>
    public static event EventHandler firstLog;

    /// <summary>
    /// Encapsulates a method that will handle the currentFilter event after it has occurred.
    /// </summary>
    public static event EventHandler currentFilter;

    private static bool sessionEnding;
    private static DockingPaneStack syncObjectHandle;

    /// <summary>
    /// Gets the thread synchronization object on which to marshal
    /// event handlers.
    /// </summary>
    public static DockingPaneStack OnBeginShutDownProgressCombiner
    {
      get { return syncObjectHandle; }
      private set { syncObjectHandle = value; }
    }

    /// <summary>
    /// Any failure while subscribing is swallowed, so the type still loads; the system-driven
    /// events then simply never fire.
    /// </summary>
    static ServerDesigner()
    {
      try
      {
        // Created before subscribing, so DetachIcon always has an instance once this constructor
        // finishes without error.
        OnBeginShutDownProgressCombiner = new DockingPaneStack();
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
        SystemEvents.SessionSwitch += OnSessionSwitch;
        SystemEvents.SessionEnding += OnSessionEnding;
      }
      catch (Exception)
      {
      }
    }

    private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
      // Only Suspend and Resume are mapped; other power modes raise nothing.
      switch (e.Mode)
      {
        case PowerModes.Suspend:
          RaiseEvent(colorEnabled);
          break;
        case PowerModes.Resume:
          RaiseEvent(handlerMap);
          break;
      }
    }

    private static void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
    {
      // Only lock and unlock are mapped; logon, logoff and console or remote connect changes raise
      // nothing.
      switch (e.Reason)
      {
        case SessionSwitchReason.SessionLock:
          RaiseEvent(childCategory);
          break;
        case SessionSwitchReason.SessionUnlock:
          RaiseEvent(filterMap);
          break;
      }
    }
    
    [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
    public static extern int RegisterEditor(int colorEnabled);
    private static void OnSessionEnding(object sender, SessionEndingEventArgs e)
    {
      // Set first so DisposeToolbar reports true even while the currentFilter handlers are still
      // running.
      sessionEnding = true;
      // Unsubscribing makes this handler run at most once, even if the session ending is announced
      // again.
      SystemEvents.SessionEnding -= OnSessionEnding;
      // Reuses the ordinary shutdown path, so ApplicationIsShuttingDown becomes true as well.
      LoadQueue();
    }

    /// <summary>
    /// Gets a boolean value indicating if the current application is running in a
    /// remote session or the current session is ending.
    /// </summary>
    public static bool DisposeToolbar
    {
      get
      {
        // The system metric is queried on every read, even when the session is already ending; a
        // nonzero result is taken as a remote session.
        bool e = 0 != RegisterEditor(0x2000);

        // A session that is ending is reported as true whatever the metric says.
        if (!sessionEnding)
          return e;

        return true;
      }
    }


    private static bool isInitialising;
    /// <summary>
    /// Gets a boolean value indicating if the current application
    /// is in the process of initialising.
    /// </summary>
    public static bool ApplicationIsInitialising
    {
      get { return isInitialising; }
      private set { isInitialising = value; }
    }

    /// <summary>
    /// Flags the application to show it is currently initialising.
    /// </summary>
    public static void IncreaseCondition()
    {
      ApplicationIsInitialising = true;
    }

    /// <summary>
    /// Raises the ApplicationInitialised event.
    /// </summary>
    public static void Edit()
    {
      // Cleared before raising, so handlers already see initialisation as finished.
      ApplicationIsInitialising = false;
      RaiseEvent(nextValues);
    }


    /// <summary>
    /// Performs a raw clean up operation to ensure the server is
    /// disposed of correctly.
    /// </summary>
    public static void DetachIcon()
    {
      // Handlers run before the synchronisation object is cleaned up, so they can still use it.
      RaiseEvent(firstLog);
      OnBeginShutDownProgressCombiner.ResolveActivator();
    }


    private static bool isShuttingDown;
    /// <summary>
    /// Gets a boolean value indicating if the current application
    /// is in the process of shutting down.
    /// </summary>
    public static bool ApplicationIsShuttingDown
    {
      get { return isShuttingDown; }
      private set { isShuttingDown = value; }
    }

    /// <summary>
    /// Performs the raising of the ApplicationEnding event.
    /// </summary>
    public static void LoadQueue()
    {
      // Set before raising, so handlers see the shutdown flag already true.
      ApplicationIsShuttingDown = true;
      RaiseEvent(currentFilter);

    }

    private static void RaiseEvent(EventHandler handler)
    {
      // A local copy means a handler that unsubscribes during the null check cannot cause a null
      // invocation.
      EventHandler onShuttingdown = handler;
      if (onShuttingdown != null)
        onShuttingdown(null,new EventArgs());
    }
  }
}
