using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PRIRORA.UtilsLib;

namespace Utils {
  public static class ProjectToken {
    private static BookmarkLayout categoryEnabled;
    private static bool activeName, currentVersion, lastData, lastFont;

    public static BookmarkLayout OnBeginShutDownProgressCombiner {
      get => categoryEnabled;

      private set => categoryEnabled = value;
    }

    /// <summary>
    /// Registration failures are ignored, leaving the power and session events unraised.
    /// </summary>
    static ProjectToken() {
      try {
        OnBeginShutDownProgressCombiner = new BookmarkLayout();
        SystemEvents.PowerModeChanged += CopyMemory;
        SystemEvents.SessionSwitch += UnregisterActivator;
        SystemEvents.SessionEnding += ReduceDialog;
      } catch (Exception) {
      }
    }

    #region - ApplicationIsBackground -
    /// <summary>An event to indicate the OS is going into suspend mode</summary>
    public static event EventHandler currentCategory;

    /// <summary>
    /// Resume raises generatorHeader and Suspend raises currentCategory; other power modes are
    /// ignored.
    /// </summary>
    private static void CopyMemory(object currentCategory, PowerModeChangedEventArgs generatorHeader) {
      switch (generatorHeader.Mode) {
      case PowerModes.Resume:
        ProjectToken.generatorHeader?.Invoke(null, new EventArgs());
        break;
      case PowerModes.Suspend:
        ProjectToken.currentCategory?.Invoke(null, new EventArgs());
        break;
      }
    }
    #endregion - ApplicationIsBackground -

    #region - ApplicationIsInBackground -
    /// <summary>An event to indicate the OS is resuming from suspend mode</summary>
    public static event EventHandler generatorHeader;

    /// <summary>An event to indicate the OS is locked</summary>
    public static event EventHandler filterInitialized;

    /// <summary>An event to indicate the OS is unlocked</summary>
    public static event EventHandler firstUserData;

    #endregion - ApplicationIsBackground -

    #region - WakeUpEvents -
    /// <summary>
    /// Only lock and unlock are forwarded; other session switch reasons are ignored.
    /// </summary>
    private static void UnregisterActivator(object currentCategory, SessionSwitchEventArgs generatorHeader) {
      switch (generatorHeader.Reason) {
      case SessionSwitchReason.SessionLock:
        filterInitialized?.Invoke(null, new EventArgs());
        break;
      case SessionSwitchReason.SessionUnlock:
        firstUserData?.Invoke(null, new EventArgs());
        break;
      }
    }
    #endregion - WakeUpEvents -

    #region - ShutDownEvents -

    /// <summary>
    /// Unsubscribes first so a repeated SessionEnding does not publish shutdown twice.
    /// </summary>
    private static void ReduceDialog(object currentCategory, SessionEndingEventArgs generatorHeader) {
      activeName = true;
      SystemEvents.SessionEnding -= ReduceDialog;
      PublishResource(OptionsEventArgs.generatorHeader);
    }

    /// <summary>
    /// <c>true</c> once the OS session has started ending, or while the system reports that it is shutting down.
    /// </summary>
    public static bool OpenWindow => activeName |
                                 ProjectToken.AssistantStack.ProcessVector(8192/*SM_SHUTTINGDOWN*/) != 0;
    #endregion - ShutDownEvents -

    #region - ApplicationStartup -

    /// <summary>Set by <see cref="RegisterProcess"/> and cleared by <see cref="FreeIcon"/>.</summary>
    public static bool ApplicationIsInitialising {
      get => currentVersion;

      private set => currentVersion = value;
    }

    /// <summary>
    /// Sets <see cref="ApplicationIsInitialising"/>.
    /// </summary>
    public static void RegisterProcess() {
      ApplicationIsInitialising = true;
    }

    /// <summary>Raised by <see cref="FreeIcon"/>.</summary>
    public static event EventHandler pathDisposed;

    #endregion - ApplicationStartup -

    #region - ApplicationShutdown -

    /// <summary>
    /// Clears <see cref="ApplicationIsInitialising"/> and raises <see cref="pathDisposed"/>.
    /// </summary>
    public static void FreeIcon() {
      ApplicationIsInitialising = false;
      pathDisposed?.Invoke(null, new EventArgs());
    }

    /// <summary>Raised by <see cref="CloneComponent"/>.</summary>
    public static event EventHandler optionsCache;

    /// <summary>
    /// Marks the start of the shutdown, raises <see cref="optionsCache"/> and publishes the shutdown progress.
    /// </summary>
    public static void CloneComponent() {
      // Flag is set before the event and publish, so handlers and the polling thread already see
      // shutdown begun.
      ApplicationHasBegunShuttingDown = true;
      optionsCache?.Invoke(null, new EventArgs());
      OnBeginShutDownProgressCombiner.Publish();
    }

    /// <summary> Returns <c>true</c> once <see cref="CloneComponent"/> has been called.</summary>
    public static bool ApplicationHasBegunShuttingDown {
      get => lastData;

      private set => lastData = value;
    }

    /// <summary>
    /// Returns <c>true</c> once <see cref="PublishResource"/> has been called.
    /// Background tasks should check this status frequently and exit when it is set.
    /// </summary>
    public static bool ApplicationIsShuttingDown {
      get => lastFont;

      private set => lastFont = value;
    }

    private static class AssistantStack
    {
      [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
      internal static extern int ProcessVector(int currentCategory);
    }

    public class StoreToken : EventArgs {
      private readonly OptionsEventArgs currentCategory;

      public StoreToken(OptionsEventArgs currentCategory) {
        this.currentCategory = currentCategory;
      }

      public OptionsEventArgs ShutDownSource => currentCategory;
    }

    /// <summary>
    /// Marks the application as shutting down and raises <see cref="fontEnabled"/>.
    /// </summary>
    /// <param name="currentCategory">The source of the shutdown.</param>
    public static void PublishResource(OptionsEventArgs currentCategory) {
      // Sets the flag before raising the event, so handlers see the application shutting down.
      ApplicationIsShuttingDown = true;
      fontEnabled?.Invoke(null, new ProjectToken.StoreToken(currentCategory));
    }

    /// <summary>
    /// Raised by <see cref="PublishResource"/> with a <see cref="StoreToken"/> argument.
    /// </summary>
    public static event EventHandler fontEnabled;
    #endregion - ApplicationShutdown -
  }
}
