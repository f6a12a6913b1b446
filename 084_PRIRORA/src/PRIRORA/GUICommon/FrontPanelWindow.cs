namespace PRIRORA.GUICommon
{
    using System.Windows;
    using System;
    using System.Threading;
    using System.Drawing;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Collections.Concurrent;
    using System.Windows.Input;
    using System.Windows.Interop;

    using PRIRORA.AssignerLib;
    using PRIRORA.MultiTouchDrivers;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.WpfCustomControls;

    using Options;

    using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;

    /// <summary>
    /// Implements a window that can be matched to a front panel display
    /// </summary>
    public class FrontPanelWindow : AppMenuWindow, ICanChangeDisplay
    {
        /// <summary>
        /// TraceSource
        /// </summary>
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("FrontPanelWindow", System.Diagnostics.SourceLevels.Warning, !PRIRORA.UtilsLib.ProcessUtil.IsInDesignMode);

        /// <summary>
        /// DisplayChanged event. Is raised if WM_DISPLAYCHANGE is received on the window
        /// </summary>
        public event System.EventHandler DisplayChanged;

        /// <summary>
        /// Listens for call to screen left changes
        /// </summary>
        private AutoEventAssignerControl m_AssignerControl;

        /// <summary>
        /// Which physical screen is this window running on.
        /// </summary>
        private ScreenID m_screenId;

        /// <summary>
        /// Monitors for Touch1 events on raw input devices
        /// </summary>
        private RawInputTouch m_touchMessageMonitor;

        /// <summary>
        /// This is true if the window is a secondary. Always false for smallscreen windows
        /// </summary>
        protected bool m_isSecondaryWindow;

        /// <summary>
        /// WM_WINDOWPOSCHANGING
        /// </summary>
        private const int WindowPosChanging = 0x0046;
        private const int DisplayChange = 0x007e;

        /// <summary>
        /// Counts how many messages we received in total (preview and regular, all types)
        /// </summary>
        private Dictionary<int, int> m_messageCount = new Dictionary<int, int>();
        private object m_messageCountLock = new object();

        /// <summary>
        /// Used to toggle pre-view messages being displayed to the console
        /// </summary>
        private bool m_displayMessageCount = false;

        /// <summary>
        /// Used to schedule a repeated task
        /// </summary>
        private Timer m_timer;

        /// <summary>
        /// Initializes a new instance of the FrontPanelWindow class.
        /// </summary>
        public FrontPanelWindow()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ScreenConfiguration.Instance.OnScreenChanged += this.ScreenConfiguration_OnScreenChanged;
            }

            if (Options.HasKvmCard)
            {
                if (Assigner.TheAssigner != null)
                {
                    this.m_AssignerControl = new AutoEventAssignerControl("CallToScreenListenerControl", AssignerRegularity.PerAutomatic);
                    this.m_AssignerControl.DisplayChanged += this.CallToScreenControlDisplayChanged;
                }
                else
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Init: Assigner is null so we can't subscribe to the Call To Screen Left!");
                }
            }

            this.Loaded += this.FrontPanelWindow_Loaded;
            this.Unloaded += this.FrontPanelWindow_Unloaded;
            this.IsVisibleChanged += this.FrontPanelWindow_VisibleChanged;
            this.Closed += (sender, e) =>
            {
                ScreenConfiguration.Instance.OnScreenChanged -= this.ScreenConfiguration_OnScreenChanged;
                this.m_timer.Dispose();
            };

            this.PreviewKeyDown += this.OnPreviewKeyDown;

            Stylus.SetIsPressAndHoldEnabled(this, false);

            // Due time 0 with period 0 runs the callback once right away and then never again,
            // until ToggleProfiling changes the period.
            this.m_timer = new Timer(this.DisplayProfilingInformation, null, 0, 0);
        }

        /// <summary>
        /// Gets or sets screen location
        /// </summary>
        public ScreenID ScreenID
        {
            get { return this.m_screenId; }
            protected set { this.m_screenId = value; }
        }

        /// <summary>
        /// Move a window between small screen and full screen
        /// </summary>
        /// <param name="screenBounds">the maximum bounds of the desired screen</param>
        private void DisplayOnScreen(Rectangle screenBounds)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DisplayOnScreen {0} Style {1} resize {2}.", this.Title, this.WindowStyle, this.ResizeMode);
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DisplayOnScreen currently ({0},{1},{2},{3}).", this.Left, this.Top, this.Width, this.Height);

            //sometimes in multimon WPF screen scaling is enabled (it shouldn't be!) and we have to correct for this.
            double dScreenScaleX = 1.0;
            double dScreenScaleY = 1.0;
            System.Windows.PresentationSource source = PresentationSource.FromVisual(this);
            // The source is null until the window has an HWND, so the scale stays 1.0 and the
            // bounds are taken as device-independent units.
            if (source != null)
            {
                System.Windows.Media.Matrix matrix = source.CompositionTarget.TransformToDevice;
                dScreenScaleX = matrix.M11;
                dScreenScaleY = matrix.M22;
            }

            // Dividing device pixels by the device transform turns them into WPF units, so at a
            // scale of 1.5 a 1920-pixel-wide screen becomes Width 1280, which renders back to 1920
            // physical pixels.
            this.Left = screenBounds.Left / dScreenScaleX;
            this.Top = screenBounds.Top / dScreenScaleY;
            this.Width = screenBounds.Width / dScreenScaleX;
            this.Height = screenBounds.Height / dScreenScaleY;

            // The border and resizing are removed so the client area covers the whole screen
            // rectangle; a border would shift it off the given bounds.
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;

            s_trace.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0, 
                "Window '{0}' displayed on {1} at ({2},{3},{4},{5}).",
                this.Title,
                this.ScreenID,
                this.Left,
                this.Top,
                this.Width,
                this.Height);
        }

        /// <summary>
        /// Make sure we set the correct position etc
        /// </summary>
        /// <param name="e">unused</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // AddHook only exists on an HwndSource, and OnSourceInitialized is the first point
            // where the HWND exists, so the cast and the hook both belong here.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            PriroraAssert.Assert(source != null, "Invalid source when creating FrontPanelWindow");
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Window '{0}' initialised to {1}.", this.Title, this.ScreenID);
            // Position is applied here as well, because SetScreen calls made during XAML
            // initialisation return early or run before an HWND exists.
            this.SetScreen(this.ScreenID);

            source.AddHook(this.FilterHwndMessages);

            // Only a primary window creates the raw-input monitor, so one process does not get two
            // monitors for the same touch device.
            if (!m_isSecondaryWindow && Options.UsesRawTouchInput)
            {
                m_touchMessageMonitor = new RawInputTouch();
            }
        }

        /// <summary>
        /// Callback that will be provided to the winproc on the window.
        /// </summary>
        /// <param name="hwnd">window</param>
        /// <param name="msg">wm_ message type</param>
        /// <param name="wParam">message parameter</param>
        /// <param name="lParam">data for the message</param>
        /// <param name="handled">should i stay or should i go</param>
        /// <returns>message results</returns>
        private IntPtr FilterHwndMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Counting happens only while profiling is on, so the lock is skipped for every
            // message when it is off.
            if (this.m_displayMessageCount)
            {
                lock (this.m_messageCountLock)
                {
                    if (this.m_messageCount.ContainsKey(msg))
                    {
                        this.m_messageCount[msg]++;
                    }
                    else
                    {
                        this.m_messageCount[msg] = 1;
                    }
                }
            }

            switch (msg)
            {
                case WindowPosChanging:
                    // Every attempted move or resize is clamped back to the screen bounds, so the
                    // window can't be dragged or resized off its display while it is full-screen
                    // or on a small display.
                    if (PRIRORA.UtilsLib.ProcessUtil.DisplayFullScreen ||
                        PRIRORA.NetworkTypes.ScreenIDHelpers.IsSmallDisplay(this.ScreenID))
                    {
                        if (PRIRORA.ScreenConfigurationLib.ScreenConfiguration.Instance.HasScreenType(this.ScreenID))
                        {
                            var rect = PRIRORA.ScreenConfigurationLib.ScreenConfiguration.Instance.GetBoundsForScreenId(this.ScreenID);
                            PRIRORA.ScreenConfigurationLib.ScreenUtils.EnforceWindowPosition(rect, lParam);
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "WM_WINDOWPOSCHANGING screen {0} '{1}' enforcing window position to {2})", this.ScreenID, this.Title, rect);
                        }
                    }
                    // Leaving handled false lets WPF and the default window procedure still
                    // process the now-adjusted position.
                    handled = false;
                    break;

                // WM_DISPLAYCHANGE is reported as handled even when nobody listens, so it never
                // reaches WPF's own processing.
                case DisplayChange:
                    // The handler is copied to a local so it can't become null between the check
                    // and the call.
                    var displayChanged = this.DisplayChanged;
                    if (displayChanged != null)
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "WM_DISPLAYCHANGE: display resolution has changed for screen {0}", this.ScreenID);
                        displayChanged(this, EventArgs.Empty);
                    }
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }


        /// <summary>
        /// Convert the the window to the right screen size and position when we find out the screen location
        /// </summary>
        /// <param name="screenId">screen location</param>
        protected void SetScreen(ScreenID screenId)
        {
            // The id is stored before the early returns, so a later OnSourceInitialized or
            // screen-changed event can still position the window.
            this.m_screenId = screenId;

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Set window '{0}' to screen {1}", this.Title, screenId);

            // SetScreenId can get called when the window in XAML is being initialised during InitializeComponent
            // In this case the window doesn't exist and we crash
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) || screenId == ScreenID.NotDefined)
            {
                return;
            }

            // If ScreenConfiguration lacks the screen, the window is left where it is, and
            // ScreenNotFound decides how loudly that is reported.
            if (ScreenConfiguration.Instance.HasScreenType(screenId))
            {
                // Outside full-screen mode only small displays are positioned here; other windows
                // keep their own size and place.
                if (ProcessUtil.DisplayFullScreen || ScreenIDHelpers.IsSmallDisplay(screenId))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Positioning window '{0}' to screen {1}", this.Title, screenId);

                    Rectangle screenRect = ScreenConfiguration.Instance.GetBoundsForScreenId(screenId);
                    this.DisplayOnScreen(screenRect);
                }
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Unable to SetScreen {0}. Screen wasn't in the ScreenConfiguration", this.ScreenID);
                this.ScreenNotFound(screenId);
            }
        }

        /// <summary>
        /// Handler for the global key presses
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="keyEventArgs">the event arguments</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "OnPreviewKeyDown called with {0} {1}", keyEventArgs.Key, keyEventArgs.SystemKey);

            if ((keyEventArgs.Key == Key.System) && (keyEventArgs.SystemKey == Key.LeftAlt))
            {
                // Disable the Alt key from being interpreted by FrontPanelWindow as it
                // triggers a system menu on the window which is not desired.
                keyEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Handles the call to screen change, moving to the UI thread when needed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void CallToScreenControlDisplayChanged(object sender, ValueEventArgs e)
        {
            // Assigner events may come on another thread; the call re-enters itself on the UI
            // thread because SetScreen touches window properties.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.CallToScreenControlDisplayChanged(sender, e)));
                return;
            }

            LedValueEventArgs changeEvent = e as LedValueEventArgs;
            if (changeEvent == null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "kvmListenerCtrl_DisplayChanged: Invalid call to screen value");
                return;
            }

            // An LED state of On is treated as "call to screen left" active; subclasses map that
            // flag to a screen id.
            ScreenID screenId = this.GetScreenIdFromCallToScreen(changeEvent.LedStatus == LedStatus.On);
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Window '{0}' got call to screen left {1} to screen {2}.", this.Title, changeEvent, screenId);
            this.SetScreen(screenId);
        }

        /// <summary>
        /// Returns the screen id this window should be displayed on in case of call to screen left / right
        /// </summary>
        /// <param name="callToScreenLeft">true if we received a call to screen left state change</param>
        /// <returns>the screenID to be used in case of true / false left state</returns>
        protected virtual ScreenID GetScreenIdFromCallToScreen(bool callToScreenLeft)
        {
            // Returning the current id makes the later SetScreen just reapply the present
            // position.
            return this.ScreenID;   // Default routing doesn't have call to screen
        }

        /// <summary>
        /// Diagnostic trace output on window unloaded
        /// </summary>
        /// <param name="sender">Who called this</param>
        /// <param name="e">Any event arguments needed</param>
        private void FrontPanelWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Window {0} unloaded.", this.Title);
        }

        /// <summary>
        /// Diagnostic trace output on window loaded
        /// </summary>
        /// <param name="sender">Who called this</param>
        /// <param name="e">Any event arguments needed</param>
        private void FrontPanelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // m_AssignerControl is created only when Assigner.TheAssigner existed in the
            // constructor, so that is when TheAssigner gets used here.
            if (this.m_AssignerControl != null)
            {
                Assigner.TheAssigner.AssignByName(this.m_AssignerControl, "Call To Screen Left", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0, AssignerFunctionLocation.Here);
            }

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Window {0} loaded.", this.Title);
        }

        /// <summary>
        /// Diagnostic trace output on window visiblility change
        /// </summary>
        /// <param name="sender">Who called this</param>
        /// <param name="e">Any event arguments needed</param>
        private void FrontPanelWindow_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Window {0} visibility changed. Was {1}, now {2}.", this.ScreenID, e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Whether the window is a satellite window; a front panel window is none unless it says
        /// so (written for 109's ExternalWindow, which overrides it)
        /// </summary>
        /// <returns>false</returns>
        protected virtual bool IsSatelliteWindow()
        {
            return false;
        }

        /// <summary>
        /// The screen with that id has been removed
        /// </summary>
        /// <param name="screenId">Id of the removed screen</param>
        /// <param name="screenDeviceId">The screen the window is on</param>
        protected virtual void ScreenRemoved(ScreenID screenId, string screenDeviceId)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Window '{0}' notified Screen {1} removed. DeviceId {2}", this.Title, screenId, screenDeviceId);
        }

        /// <summary>
        /// Traces that the screen can't be found
        /// </summary>
        /// <param name="screenID">Screen that can't be found</param>
        protected virtual void ScreenNotFound(ScreenID screenID)
        {
            var showErrorMessage = true;

            // Console (OSV2 SmallScreen window) doesn't need any message
            if (screenID == ScreenID.Ts300SmallScreen || !ProcessUtil.IsOnAConsole)
            {
                showErrorMessage = false;
            }

            s_trace.TraceEvent(showErrorMessage ? System.Diagnostics.TraceEventType.Error : System.Diagnostics.TraceEventType.Information, 0, "Screen {0} not detected.", screenID);
        }

        /// <summary>
        /// The screen with that id has been added
        /// </summary>
        /// <param name="screenID">Id of added screen</param>
        protected virtual void ScreenAdded(ScreenID screenID)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Window '{0}' notified screen {1} added.", this.Title, screenID);
        }

        private void ScreenConfiguration_OnScreenChanged(ScreenSettings screen, ScreenOperation id)
        {
            // Screen changes may be raised off the UI thread; the call is posted to the dispatcher
            // and then handled there, so the check passes.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new ScreenChangedDelegate(this.ScreenConfiguration_OnScreenChanged), screen, id);
                return;
            }

            // Every window receives every screen's events, so it reacts only to its own screen id.
            if (screen.Id != this.ScreenID)
            {
                return;
            }

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "FrontPanelWindow::ScreenConfiguration_OnScreenChanged() Screen={0}, Window={1}. operation {2}", screen.Name, this.Title, id);

            switch (id)
            {
                case ScreenOperation.Remove:
                    this.ScreenRemoved(this.ScreenID, screen.DeviceId);
                    // Resizing is enabled again only once no configured screen still carries this
                    // id, so the window stays usable without a display.
                    if (!ScreenConfiguration.Instance.GetScreens().Any(this.AllocateDevice))
                    {
                        // Allow resizing as long as there's no screen in the manager
                        this.WindowStyle = WindowStyle.SingleBorderWindow;
                        this.ResizeMode = ResizeMode.CanResize;
                    }

                    break;

                case ScreenOperation.Add:
                case ScreenOperation.Change:
                    // Added and Changed both reposition the window; only Added first calls
                    // ScreenAdded.
                    if (id == ScreenOperation.Add)
                    {
                        this.ScreenAdded(ScreenID);
                    }

                    this.SetScreen(ScreenID);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Toggles a displaying of profiling information
        /// </summary>
        protected void ToggleProfiling()
        {
            this.m_displayMessageCount = !this.m_displayMessageCount;
            // A period of 1000 ms reports once a second; 0 with due time 0 fires once more and
            // then stops, so the last counts still get printed.
            var useMilliSeconds = this.m_displayMessageCount ? 1000 : 0; // Run the lookup every second.
            this.m_timer.Change(0, useMilliSeconds);

            Console.WriteLine(string.Format("Toggled to profiling to {0}", m_displayMessageCount));
        }

        private void DisplayProfilingInformation(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("FrontPanelWindow.DisplayProfilingInformation");

                // The same lock as FilterHwndMessages is used because the timer runs on a
                // thread-pool thread while the UI thread is counting.
                lock (this.m_messageCountLock)
                {
                    // This might be best displayed as a table...
                    foreach (KeyValuePair<int, int> messageKvp in this.m_messageCount)
                    {
                        Console.WriteLine(string.Format("Message {0} happened {1} times.", messageKvp.Key, messageKvp.Value));
                    }

                    // Clearing after printing makes each report show the counts since the previous
                    // one, not running totals.
                    this.m_messageCount.Clear();
                }

                Console.WriteLine("------------------------");
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, string.Format("DisplayProfilingInformation failed with {0}", ex));
                // The exception is rethrown only when unhandled exceptions are set to end the
                // process; otherwise it is only traced, so the timer thread keeps going.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Determines whether screen ID includes screen
        /// </summary>
        /// <param name="device">device to find on screen</param>
        /// <returns>true if device has been found</returns>
        private bool AllocateDevice(ScreenSettings device)
        {
            return device.Id == this.ScreenID;
        }
    }
}
