/*
 * Main front-panel window that links its view to assigner functions and decides where the
 * overview, automation and effects content appears: inside this window or in a separate external
 * window. The constructor subscribes to screen, touch, power, model and data-context events.
 * SetDataContext then hooks the four external-screen selection LEDs; their handlers store the
 * chosen ExternalScreen in m_externalScreen and call MoveToExternalWindow while the external
 * window is visible. MoveToExternalWindow moves the overview window handle between OverviewHost
 * and the external window, and the two panels between their grids and the external window, always
 * running on the dispatcher thread. Instance_OnScreenChanged re-applies or undoes that choice as
 * the external screen is connected or removed, and MakeInitialAssignmentsEventHandler pairs
 * control groups with function groups once.
 */
namespace PRIRORA.FrontPanel
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Windows.Media.Effects;
    using Microsoft.Win32;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerGroups;
    using PRIRORA.CmdInterp;
    using PRIRORA.DisplayUtils;
    using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
    using PRIRORA.FrontPanel.Controls;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GUICommon;
    using PRIRORA.GUIUtils;
    using PRIRORA.GUIUtils.HelperClasses;
    using PRIRORA.MultiTouchDrivers;
    using PRIRORA.NetworkTypes;
    using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.MelleNor.Controls.Live;
    using Severity;
    using StatusBarLib;
    using PRIRORA.TempestUtils;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.FrontPanel.Data;
    using ChannelView.Controls.Live.ConsoleConfiguration;
    using ChannelView.Controls.Live.ChannelStrips;
    using ChannelView.Controls.Live.DetailsWindow;
    using PRIRORA.BrariTor.Views;
    using PRIRORA.FrontPanel.Controls.EventManagement;
    using PRIRORA.FrontPanel.Controls.TalkbackGroups;
    using PRIRORA.FrontPanel.Controls.SignalSwitcher;
    using PRIRORA.ScreenQuery.Controls.Live;
    using PRIRORA.WpfCustomControls;
    using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;
    using StatusBar = PRIRORA.StatusBarLib.StatusBar;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : FrontPanelWindow
    {
        /// <summary>
        /// Handle of the overview window
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "This handle is accessed through assigner data path")]
        private readonly AssignerVariable<IntPtr> m_overviewHandle;

        /// <summary>
        /// Set once the front panel content has been rendered
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "off state needed")]
        private readonly AssignerVariable<bool> m_fpLoaded;

        /// <summary>
        /// Contains the external window
        /// </summary>
        private ExternalWindow m_externalWindow;

        /// <summary>
        /// Contains the screen configuration of the external window
        /// </summary>
        private MainWindow.ExternalScreen m_externalScreen = MainWindow.ExternalScreen.None;

        /// <summary>
        /// m_dataContext
        /// </summary>
        private Root m_dataContext;

        /// <summary>
        /// DetailsVisibleSelectionFunction
        /// </summary>
        private readonly SelectionFunction m_detailsVisibleSelectionFunction;

        /// <summary>
        /// The currently selected screen page menu root item
        /// </summary>
        private ScreenPageMenuRootItem m_selectedScreenPageMenuRootItem;

        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
        {
            // Must run first so that the named XAML elements used by the handlers below exist
            // before anything is subscribed.
            InitializeComponent();
            // Size is fixed at 1280 by 1024 and passed through ScreenUtils so the window border is
            // added on top of those values.
            Width = ScreenUtils.GetWidthWithBorders(1280);
            Height = ScreenUtils.GetHeightWithBorders(1024);
            // Runtime-only setup. In the designer the two assigner variables stay null and
            // ContentRendered is never hooked, so m_fpLoaded is never set there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.m_fpLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.Here);
                this.m_overviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.Here);
                // Every change of the shared overview handle is routed to
                // OverviewHandle_OnValueChanged, which places the handle in the external window or
                // in OverviewHost.
                this.m_overviewHandle.OnValueChanged += this.OverviewHandle_OnValueChanged;
                this.ContentRendered += this.MainWindow_ContentRendered;
            }
            // Screen add and remove events drive both the status-bar messages and the showing or
            // hiding of the external window in Instance_OnScreenChanged.
            ScreenConfiguration.Instance.OnScreenChanged += this.Instance_OnScreenChanged;
            MultiTouchHandler.TouchChanged += this.Instance_TouchChanged;
            this.StatusMessageListWindow = new StatusMessageListWindow();

            // The handler removes itself on its first call, so the group assignments are made once
            // even if the event is raised again.
            App.MakeInitialAssignments += this.MakeInitialAssignmentsEventHandler;

            // make sure that we retailor the mouse cursor correctly after system suspend
            SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;

            // The title is set here from the current model and rebuilt by
            // CurrentModel_ValueChanged whenever the model value changes.
            SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += this.CurrentModel_ValueChanged;
            var currentModel = (Model)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            Title = "Channel View - Northwind Consoles " + EnumDescriptionConverter.Instance.Convert(currentModel, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // This per-channel selection function has toggle-select turned on. It is kept in
                // step with the channel details visibility in ChannelDetails_OnIsVisibleChanged
                // and is left null in the designer.
                this.m_detailsVisibleSelectionFunction = new SelectionFunction("ChannelPopup.Visible", 0, AssignerRegularity.PerChan, 0, false, toggleSelect: true, LedColourType.NotSet);
            }

            // SetDataContext unsubscribes itself, so only the first DataContext change wires the
            // selection LEDs.
            this.DataContextChanged += this.SetDataContext;

            // Registers a ToggleProfiling command under a "MainWindow" level of the command
            // interpreter, creating that level if it is not there yet.
            Interp.Instance.FindOrAddLevel("MainWindow", "MainWindow test commands")
                .AddCmd(new Cmd("ToggleProfiling", "Toggle the profiling state", this.ToggleProfiling));
        }

        /// <summary>
        /// A trace source that is configured to give severity levels.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

        /// <summary>
        /// Sets the data context of the UI for when the window has been fully constructed.
        /// Only to be executed the once.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SetDataContext(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Removing the handler before anything else means a later replacement of DataContext
            // is not wired again. If the first value is not a Root, m_dataContext stays null.
            this.DataContextChanged -= this.SetDataContext;
            var root = this.DataContext as Root;
            if (root != null)
            {
                this.m_dataContext = root;
                // Each selection LED raises BoolLedStateChanged for both on and off changes. The
                // handlers act only when their LED becomes true.
                m_dataContext.NoneScreenSelection.BoolLedStateChanged += new EventHandler(ExternalScreenSelection_None);
                m_dataContext.OverviewScreenSelection.BoolLedStateChanged += new EventHandler(ExternalScreenSelection_Overview);
                m_dataContext.AutomationScreenSelection.BoolLedStateChanged += new EventHandler(ExternalScreenSelection_Automation);
                m_dataContext.EffectsScreenSelection.BoolLedStateChanged += new EventHandler(ExternalScreenSelection_Effects);
                // Both the screen query page and the talkback groups UI share one handler, because
                // either of them being on screen affects whether channel details may close.
                m_dataContext.ScreenPageMenu.SelectScreenQuery.BoolLedStateChanged += OnScreenQueryOrTalkbackGroupsVisibilityChanged;
                m_dataContext.TalkbackGroups.UiOnScreen.BoolLedStateChanged += OnScreenQueryOrTalkbackGroupsVisibilityChanged;
            }
        }

        private void OnScreenQueryOrTalkbackGroupsVisibilityChanged(object? sender, EventArgs? e)
        {
            // Both states are read again on every change rather than taken from the sender. For
            // example, query visible and talkback hidden gives true, which makes AllowedToClose
            // false. Only when both are false may channel details close.
            var isScreenQueryVisible =
                (bool)m_dataContext.ScreenPageMenu.SelectScreenQuery.BoolLedState
                || (bool)m_dataContext.TalkbackGroups.UiOnScreen.BoolLedState;
            m_dataContext.Bay.ChannelDetails.AllowedToClose = !isScreenQueryVisible;
        }

        /// <summary>
        /// Gets the status message list window.
        /// </summary>
        /// <value>The status message list window.</value>
        public StatusMessageListWindow StatusMessageListWindow { get; private set; }

        /// <summary>
        /// Opens the external window and follows changes of the screen page menu
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The external window is created here, after loading, so m_externalWindow is null
            // until then. Methods that can run earlier check for null.
            this.CreateExternalWindow();

            var root = this.DataContext as Root;
            // Root is required at this point. The root-item change feeds
            // ScreenPageMenuRootItemChanged, which can take content back from the external window.
            PriroraAssert.Assert(root != null);
            root.ScreenPageMenu.SelectedRootItem.ValueChanged += new EventHandler(this.ScreenPageMenuRootItemChanged);
        }

        /// <summary>
        /// Handles the PowerModeChanged event when resumed,
        /// ensuring the ash is retailored for the desired mouse cursor
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Microsoft.Win32.PowerModeChangedEventArgs"/> instance containing the event data.</param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Resume is acted on. Suspend and status-change notifications fall through
            // without any effect.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // On a console the cursor is placed at the left and bottom coordinates of the
                    // primary screen's bounds. On other machines the cursor is left where it is.
                    if (ProcessUtil.IsOnAConsole)
                    {
                        Win32API.SetCursorPos(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom);
                    }
                    break;
            }
        }

        private void CurrentModel_ValueChanged(object sender, EventArgs e)
        {
            // The change may be raised on any thread, so the title rebuild is posted to the
            // window's dispatcher. The model is read again inside the posted action, so the latest
            // value is used.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var currentModel = (Model)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                Title = "Channel View - Northwind Consoles " + EnumDescriptionConverter.Instance.Convert(currentModel, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            }));
        }

        /// <summary>
        /// Flags the front panel as loaded once its content has been rendered
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // Unsubscribing makes FPLoaded go true once, on the first render, and never be set
            // again by this window.
            this.ContentRendered -= this.MainWindow_ContentRendered;
            this.m_fpLoaded.Value = true;
        }

        /// <summary>
        /// Create an external window on the next screen, if it exists
        /// </summary>
        private void CreateExternalWindow()
        {
            // The window is always created so the other methods can use it, but it is only shown
            // under the condition below.
            this.m_externalWindow = new ExternalWindow();
            // Shown when running neither on a console nor pretending to be on one, or whenever an
            // External screen type is configured. Otherwise it stays hidden until
            // Instance_OnScreenChanged shows it.
            if ((!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) || ScreenConfiguration.Instance.HasScreenType(ScreenID.External))
            {
                this.m_externalWindow.Show();
            }
        }

        /// <summary>
        /// Close the external window.
        /// </summary>
        internal void CloseExternalWindow()
        {
            this.m_externalWindow.ForceClose();
        }

        /// <summary>
        /// Updates external window based on lockout status information
        /// </summary>
        /// <param name="data">Display data used to update lockout, or null for normal screen operation</param>
        internal void ModalDialogDisplayUpdate(DisplayData data)
        {
            // A lockout update arriving before the window has loaded is ignored.
            if (this.m_externalWindow == null)
            {
                return;
            }

            // Null data means normal operation, so any lock screen on the external window is
            // removed.
            if (data == null)
            {
                this.m_externalWindow.ShowLockScreen(false);
                return;
            }

            // Only a surface-lock dialog puts the lock screen up. Other dialog types leave the
            // lock screen in its current state.
            if (data.Type == DialogType.SurfaceLock)
            {
                this.m_externalWindow.ShowLockScreen(true);
            }
        }

        /// <summary>
        /// Sets the value of the ExternalScreenSelection bay-rep function, based on ExternalScreenDisplayMode function
        /// </summary>
        /// <param name="screenType">Screen type associated with this button</param>
        private void ExternalScreenSelection_ScreenEnum(MainWindow.ExternalScreen screenType)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "ExternalScreenSelection_ScreenEnum - setting external screen to {0}", screenType);
            // The choice is always stored, even when it cannot be applied yet.
            // Instance_OnScreenChanged applies it when the external screen is connected later.
            this.m_externalScreen = screenType;
            // While the external window is hidden, nothing is moved. The content stays wherever it
            // currently is.
            if (this.m_externalWindow != null && this.m_externalWindow.IsVisible)
            {
                this.MoveToExternalWindow(this.m_externalScreen);
            }
        }

        /// <summary>
        /// Handles the external screen selection for a change to none
        /// </summary>
        /// <param name="sender">sender</param><param name="e">e</param>
        private void ExternalScreenSelection_None(object sender, EventArgs e)
        {
            // Acting only on the LED turning true means the previously selected LED turning off
            // does not undo the new selection.
            if ((bool)this.m_dataContext.NoneScreenSelection.BoolLedState)
            {
                this.ExternalScreenSelection_ScreenEnum(MainWindow.ExternalScreen.None);
            }
        }

        /// <summary>
        /// Handles the external screen selection for a change to overview
        /// </summary>
        /// <param name="sender">sender</param><param name="e">e</param>
        private void ExternalScreenSelection_Overview(object sender, EventArgs e)
        {
            if ((bool)this.m_dataContext.OverviewScreenSelection.BoolLedState)
            {
                this.ExternalScreenSelection_ScreenEnum(MainWindow.ExternalScreen.Overview);
            }
        }

        /// <summary>
        /// Handles the external screen selection for a change to automation
        /// </summary>
        /// <param name="sender">sender</param><param name="e">e</param>
        private void ExternalScreenSelection_Automation(object sender, EventArgs e)
        {
            if ((bool)this.m_dataContext.AutomationScreenSelection.BoolLedState)
            {
                this.ExternalScreenSelection_ScreenEnum(MainWindow.ExternalScreen.Automation);
            }
        }

        /// <summary>
        /// Handles the external screen selection for a change to effects
        /// </summary>
        /// <param name="sender">sender</param><param name="e">e</param>
        private void ExternalScreenSelection_Effects(object sender, EventArgs e)
        {
            if ((bool)this.m_dataContext.EffectsScreenSelection.BoolLedState)
            {
                this.ExternalScreenSelection_ScreenEnum(MainWindow.ExternalScreen.Effects);
            }
        }

        /// <summary>
        /// Should removes the external window.
        /// </summary>
        private void PressSelectNoneScreenButton()
        {
            // Can be reached from non-UI threads, so it re-posts itself to the dispatcher and
            // returns. The press is then sent from the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.PressSelectNoneScreenButton));
                return;
            }

            this.m_dataContext.SelectNoneScreen.SendPress();
        }

        /// <summary>
        /// Checks when the user has selected a tab that we shouldn't have an external window for
        /// and removes it.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ScreenPageMenuRootItemChanged(object sender, EventArgs e)
        {
            // The sender is the root-item view model, and its value is cached for
            // Instance_OnScreenChanged, which checks the same page-versus-external-screen pairs.
            this.m_selectedScreenPageMenuRootItem = ((EnumAssignerControlViewModel<ScreenPageMenuRootItem>)sender).Value;

            // When the page being opened is the same content the external window is showing,
            // select-none is pressed so that content is not taken over by both places. For
            // example, with Effects external and the Effects page selected, the condition is true.
            if ((this.m_externalScreen == ExternalScreen.Automation && this.m_selectedScreenPageMenuRootItem == ScreenPageMenuRootItem.Automation)
                || (this.m_externalScreen == ExternalScreen.Effects && this.m_selectedScreenPageMenuRootItem == ScreenPageMenuRootItem.Effects)
                || (this.m_externalScreen == ExternalScreen.Overview && this.m_selectedScreenPageMenuRootItem == ScreenPageMenuRootItem.Overview))
            {
                this.PressSelectNoneScreenButton();
            }

            // Any open popup is cleared on every root-page change, whether or not the external
            // screen was affected.
            InterCancellingPopupSelector.Instance.SetCurrentOpenPopupInstance(null);
        }

        /// <summary>
        /// Moves the current external screen to the desired external screen
        /// </summary>
        /// <param name="desiredScreen">The desired screen.</param>
        private void MoveToExternalWindow(MainWindow.ExternalScreen desiredScreen)
        {
            // Every failure in the move is logged. The exception is thrown again only when
            // ProcessUtil says unhandled exceptions should end the process; otherwise the move is
            // abandoned partway.
            try
            {
                // Called from LED handlers, screen events and PressSelectNoneScreenButton, so the
                // work is re-posted to the dispatcher when it arrives off the UI thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() => this.MoveToExternalWindow(desiredScreen)));
                    return;
                }

                if (this.m_externalWindow != null)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "MoveToExternalWindow - desired screen {0}", desiredScreen);
                    switch (desiredScreen)
                    {
                        case MainWindow.ExternalScreen.None:
                            {
                                // SetExternalWindow's result is treated as the handle the external
                                // window was hosting. That handle is compared with the overview
                                // handle below.
                                var externalHandle = this.m_externalWindow.SetExternalWindow(IntPtr.Zero);
                                // The code treats the external window as holding either a window
                                // handle or a user control. Only when no handle was hosted is a
                                // control looked for and returned to its grid.
                                if (externalHandle == IntPtr.Zero)
                                {
                                    UserControl externalUserControl = this.m_externalWindow.SetExternalControl(null);
                                    if (externalUserControl == this.AutomationPanel)
                                    {
                                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Bringing automation panel back internally");
                                        // The panel goes back into its own grid only after
                                        // SetExternalControl has taken it out of the external
                                        // window, because a WPF element can have only one parent.
                                        this.AutomationPanelGrid.Children.Add(this.AutomationPanel);
                                    }
                                    else if (externalUserControl == this.EffectsPanel)
                                    {
                                        this.EffectsPanelGrid.Children.Add(this.EffectsPanel);
                                    }
                                }
                                // The overview is handed back to OverviewHost when it was the
                                // handle just released, or when the host has no guest at all. This
                                // also covers the host being empty at startup.
                                if (externalHandle == this.m_overviewHandle.Value || this.OverviewHost.GuestWindowHandle == IntPtr.Zero)
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Bringing overview window back internally");
                                    this.OverviewHost.SetGuestWindow(this.m_overviewHandle.Value);
                                }
                            }
                            break;
                        case MainWindow.ExternalScreen.Overview:
                            {
                                // Any panel in the external window is returned to its grid first.
                                // Then the overview handle is taken off the host and given to the
                                // external window, so it is never parented in both.
                                UserControl externalUserControl = this.m_externalWindow.SetExternalControl(null);
                                if (externalUserControl == this.AutomationPanel)
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Bringing automation panel back internally");
                                    this.AutomationPanelGrid.Children.Add(this.AutomationPanel);
                                }
                                else if (externalUserControl == this.EffectsPanel)
                                {
                                    this.EffectsPanelGrid.Children.Add(this.EffectsPanel);
                                }

                                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Moving overview externally");
                                this.OverviewHost.SetGuestWindow(IntPtr.Zero);
                                this.m_externalWindow.SetExternalWindow(this.m_overviewHandle.Value);
                            }
                            break;
                        case MainWindow.ExternalScreen.Automation:
                            {
                                // The hosted handle is released before the automation panel is
                                // placed. The effects panel, if it was external, is sent back, and
                                // the overview returns to the host under the same rule as the None
                                // case.
                                var externalHandle = this.m_externalWindow.SetExternalWindow(IntPtr.Zero);
                                UserControl externalUserControl = this.m_externalWindow.SetExternalControl(this.AutomationPanel);
                                if (externalUserControl == this.EffectsPanel)
                                {
                                    this.EffectsPanelGrid.Children.Add(this.EffectsPanel);
                                }
                                if (externalHandle == this.m_overviewHandle.Value || this.OverviewHost.GuestWindowHandle == IntPtr.Zero)
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Bringing overview window back internally");
                                    this.OverviewHost.SetGuestWindow(this.m_overviewHandle.Value);
                                }
                            }
                            break;
                        case MainWindow.ExternalScreen.Effects:
                            {
                                // This case mirrors the automation case, with the two panels
                                // swapped.
                                var externalHandle = this.m_externalWindow.SetExternalWindow(IntPtr.Zero);
                                UserControl externalUserControl = this.m_externalWindow.SetExternalControl(this.EffectsPanel);
                                if (externalUserControl == this.AutomationPanel)
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Bringing automation panel back internally");
                                    this.AutomationPanelGrid.Children.Add(this.AutomationPanel);
                                }
                                if (externalHandle == this.m_overviewHandle.Value || this.OverviewHost.GuestWindowHandle == IntPtr.Zero)
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Bringing overview window back internally");
                                    this.OverviewHost.SetGuestWindow(this.m_overviewHandle.Value);
                                }
                            }
                            break;
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "MoveToExternalWindow: no external window to update.");
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "MoveToExternalWindow: error updating external screen {0}", ex);
                // Without this flag the error only reaches the trace log, and the caller carries
                // on.
                if (UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Makes the initial assignments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MakeInitialAssignmentsEventHandler(object sender, EventArgs eventArgs)
        {
            // Unsubscribes first so these assignments run once per window instance.
            App.MakeInitialAssignments -= this.MakeInitialAssignmentsEventHandler;
            // The same helper function id is used to drive the channel-details FX screen assigner
            // below.
            NetworkFunctionId bayInsertedRackSlotHelperFuncId = new NetworkFunctionId("BayInsertedRackSlotHelper.Fn", AssignerRegularity.PerConsole, 1, 0, AssignerFunctionLocation.Here);

            // FX Screen
            new RegularityRegularGroupAssigner(
                "EffectsFXScreen",
                AssignerRegularity.PerChan,
                1,
                "FXFunctions",
                new NetworkFunctionId("FXSlots.SelectedRegular", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                null,
                null,
                true);
            // Both FX screen assigners use the FXFunctions group. The effects screen follows
            // FXSlots.SelectedRegular, while channel details follows the inserted rack slot
            // helper.
            new RegularityRegularGroupAssigner(
                "ChannelDetailsFXScreen",
                AssignerRegularity.PerChan,
                1,
                "FXFunctions",
                bayInsertedRackSlotHelperFuncId,
                null,
                null,
                true);

            // FX strip control group
            GroupManager.Instance.Assign(new ControlGroupId("FXStripControls", AssignerRegularity.PerChan, 1, 0), new FunctionGroupId("FXStripFunctions", AssignerRegularity.PerChan, 1, 0));

            // FX slots
            GroupManager.Instance.Assign(new ControlGroupId("FXSlots", AssignerRegularity.PerChan, 1, 0), new FunctionGroupId("FXSlotsFunctions", AssignerRegularity.PerChan, 1, 0));

            // Connectivity controls
            GroupManager.Instance.Assign(
                new ControlGroupId("ConnectivityControls", AssignerRegularity.PerConsole, 0, 0),
                new FunctionGroupId("ConnectivityFunctions", AssignerRegularity.PerConsole, 0, 0));

            // Metering/status labels
            new ContextGroupAssigner(
                "ContextLabels",
                AssignerRegularity.PerSurface,
                1,
                0,
                "SelectedPathLabelsFunctions",
                "MatrixSelectedCrosspointLabelsFunctions",
                AssignerRegularity.PerConsole,
                0,
                0);

            // Context Legend: Front Panel Controls
            new ContextGroupAssigner(
                "ContextLegendFP.PerSurface",
                AssignerRegularity.PerConsole,
                0,
                0,
                "StripFPFunctions.Path",
                "StripFPMatrixFunctions",
                AssignerRegularity.NotSet,
                0,
                0);
            // The per-surface context legend control group is paired with the per-console
            // FPFunctions group.
            GroupManager.Instance.Assign(
                new ControlGroupId("ContextLegendFP", AssignerRegularity.PerSurface, 1, 0),
                new FunctionGroupId(
                    "FPFunctions",
                    AssignerRegularity.PerConsole,
                    0,
                    0));
            // Both the effects and the channel-details FX overall DSP control groups are paired
            // with the same per-console function group, so both show the same functions.
            GroupManager.Instance.Assign(
                new ControlGroupId("EffectsFXOverallDsp", AssignerRegularity.PerChan, 1, 0),
                new FunctionGroupId("FXOverallDspFunctions", AssignerRegularity.PerConsole, 0, 0));
            GroupManager.Instance.Assign(
                new ControlGroupId("ChannelDetailsFXOverallDsp", AssignerRegularity.PerChan, 1, 0),
                new FunctionGroupId("FXOverallDspFunctions", AssignerRegularity.PerConsole, 0, 0));

            // Metering
            GroupManager.Instance.Assign(
                new ControlGroupId("SoloMeters", AssignerRegularity.PerConsole, 1, 0),
                new FunctionGroupId("SoloMetersFunctions", AssignerRegularity.PerConsole, 1, 0));

            // Rehearse Mode
            GroupManager.Instance.Assign(
                new ControlGroupId("GlobalRehearseModeControls", AssignerRegularity.PerConsole, 0, 0),
                new FunctionGroupId("GlobalRehearseModeFunctions", AssignerRegularity.PerConsole, 0, 0));

            // IO Versioning Screen Link
            GroupManager.Instance.Assign(IOVersioningGroups.RootControlGroupId, IOVersioningGroups.RootFunctionGroupId);

            // Screen Query
            GroupManager.Instance.Assign(ScreenPageMenuGroups.RootControlGroupId, ScreenPageMenuGroups.RootFunctionGroupId);

            // Surface Controls
            GroupManager.Instance.Assign(new ControlGroupId("SurfaceControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("StatusFunctions", AssignerRegularity.PerConsole, 0, 0));

            // Bus navigation
            GroupManager.Instance.Assign(new ControlGroupId("BusNavigationControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("BusNavigationFunctions", AssignerRegularity.PerConsole, 0, 0));

            // FP Screen query
            GroupManager.Instance.Assign(new ControlGroupId("FPScreenQueryControls", AssignerRegularity.PerConsole, 1, 0), new FunctionGroupId("FPScreenQueryFunctions", AssignerRegularity.PerConsole, 1, 0));

            // IO Setup
            GroupManager.Instance.Assign(IOSetupGroups.RootControlGroupId, IOSetupGroups.RootFunctionGroupId);

            // Dante IO Setup
            GroupManager.Instance.Assign(DanteIoSetupGroups.RootControlGroupId, DanteIoSetupGroups.RootFunctionGroupId);

            // Talkback Groups
            GroupManager.Instance.Assign(new ControlGroupId("TalkbackGroupsControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("TalkbackGroupsFunctions", AssignerRegularity.PerConsole, 0, 0));

            // Signal switcher
            GroupManager.Instance.Assign(new ControlGroupId("SignalSwitcherControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("SignalSwitcherFunctions", AssignerRegularity.PerConsole, 0, 0));

            // Event Management
            GroupManager.Instance.Assign(EventManagementGroups.TopLevelControlGroupId, EventManagementGroups.TopLevelFunctionGroupId);
        }

        /// <summary>
        /// Connected touch produces a normal status message and disconnected touch produces an
        /// error message. Both are long-duration messages naming the screen.
        /// </summary>
        private void Instance_TouchChanged(ScreenSettings screen, bool connected)
        {
            if (connected)
            {
                StatusBar.SendMessage(new StatusMsgEventArgs($"Touch reconnected on screen {screen.Name}.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
            else
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs($"Touch disconnected on screen {screen.Name}.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }

        /// <summary>
        /// Add posts a status message and Remove posts a warning. Any other operation posts nothing
        /// but still reaches the check below.
        /// </summary>
        private void Instance_OnScreenChanged(ScreenSettings screen, ScreenOperation operation)
        {
            if (operation == ScreenOperation.Add)
            {
                StatusBar.SendMessage(new StatusMsgEventArgs($"Screen {screen.Name} connected.", MsgAssignerArgs.StatusMessageDuration.Long));
            }
            else if (operation == ScreenOperation.Remove)
            {
                StatusBar.SendMessage(new WarningMsgEventArgs($"Screen {screen.Name} disconnected.", MsgAssignerArgs.StatusMessageDuration.Long));
            }

            // Showing and hiding the external window happens only for the External screen, and
            // only when ProcessUtil.HideWindowWhenScreenNotFound is set.
            if (screen.Id != ScreenID.External || !ProcessUtil.HideWindowWhenScreenNotFound)
            {
                return;
            }

            // The work is wrapped through TopLevelExceptionHandling together with this class's
            // trace source, so it runs the same way on either path at the end of the method.
            var action = TopLevelExceptionHandling.Wrap(
                delegate
                {
                    if (operation == ScreenOperation.Add)
                    {
                        // When the main window is already showing the page that is about to go
                        // external, the main view is switched to channel view at Render priority,
                        // after the move below has been queued.
                        if (m_selectedScreenPageMenuRootItem == ScreenPageMenuRootItem.Automation && m_externalScreen == ExternalScreen.Automation
                        || m_selectedScreenPageMenuRootItem == ScreenPageMenuRootItem.Effects && m_externalScreen == ExternalScreen.Effects
                        || m_selectedScreenPageMenuRootItem == ScreenPageMenuRootItem.Overview && m_externalScreen == ExternalScreen.Overview)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var currentRootPageMenuRoot = this.DataContext as Root;
                                if (currentRootPageMenuRoot is not null)
                                {
                                    PriroraAssert.Assert(currentRootPageMenuRoot != null);
                                    currentRootPageMenuRoot.ScreenPageMenu.SwitchToChannelView();
                                }
                            }), DispatcherPriority.Render);
                        }
                        // The stored selection is applied before the window is shown. This is the
                        // deferred move that ExternalScreenSelection_ScreenEnum skipped while the
                        // window was hidden.
                        this.MoveToExternalWindow(this.m_externalScreen);
                        this.m_externalWindow.Show();
                    }
                    else if (operation == ScreenOperation.Remove)
                    {
                        // On removal all content is brought back internally first, so nothing is
                        // left inside the hidden window.
                        this.MoveToExternalWindow(ExternalScreen.None);
                        this.m_externalWindow.Hide();
                    }
                },
                s_trace,
                null);

            // Runs directly on the UI thread; otherwise Invoke blocks the calling thread until the
            // action completes.
            if (CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Passes the new overview window handle to the external window or the overview host
        /// </summary>
        /// <param name="name">Name of the variable</param>
        /// <param name="value">The new handle</param>
        private void OverviewHandle_OnValueChanged(string name, IntPtr value)
        {
            // The field's current value is read again inside each dispatched action instead of
            // using the value argument. Invoke blocks the notifying thread until the handle has
            // been placed.
            s_trace.TraceEvent(TraceEventType.Information, 0, "OverviewHandle_OnValueChanged: {0}", value);
            // The handle goes to the external window only while overview is the external selection
            // and that window is visible. In every other case OverviewHost receives it.
            if (this.m_externalScreen == ExternalScreen.Overview && this.m_externalWindow != null && this.m_externalWindow.IsVisible)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "Updating external window with handle");
                this.Dispatcher.Invoke(
                    () => this.m_externalWindow.SetExternalWindow(this.m_overviewHandle.Value));
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "Updating overview host with handle");
                this.Dispatcher.Invoke(
                delegate
                {
                    this.OverviewHost.SetGuestWindow(this.m_overviewHandle.Value);
                });
            }
        }

        /// <summary>
        /// Handles a click of the status bar display
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void StatusBarDisplay_Clicked(object sender, RoutedEventArgs e)
        {
            // Creates a new window if the property has been cleared, then toggles it between shown
            // and hidden.
            if (this.StatusMessageListWindow == null)
            {
                this.StatusMessageListWindow = new StatusMessageListWindow();
            }

            this.StatusMessageListWindow.ToggleState();
        }

        private void ToggleTimeCodeDisplayMode()
        {
            var root = this.DataContext as Root;
            PriroraAssert.Assert(root != null);
            // Each press of the status-bar time function switches between the two time display
            // modes. Both the mouse and touch handlers come here.
            root.SystemSetup.StatusBarTimeIsTimeOfDay.SendPress();
        }

        private void TimeCodeBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ToggleTimeCodeDisplayMode();
        }

        private void TimeCodeBorder_TouchDown(object sender, TouchEventArgs e)
        {
            // Touch is ignored unless ProcessUtil enables touch handling, while the mouse path
            // always toggles.
            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }
            this.ToggleTimeCodeDisplayMode();
        }

        private void SelectedCue_OnTextChanged(object sender, RoutedEventArgs e)
        {
            // Text wrapped in "- " and " -", such as "- X -", is shown in normal weight. Any other
            // text, such as "Cue 3", is shown in bold.
            if (SelectedCueText.Text.StartsWith("- ") && SelectedCueText.Text.EndsWith(" -"))
            {
                SelectedCueText.FontWeight = FontWeights.Normal;
            }
            else
            {
                SelectedCueText.FontWeight = FontWeights.Bold;
            }
        }

        private void ChannelDetails_OnIsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            var root = this.DataContext as Root;
            if (root is not null)
            {
                // Keeps the per-channel selection function in step with the details visibility.
                // This is skipped while DataContext is not a Root.
                this.m_detailsVisibleSelectionFunction.Selected = root.Bay.ChannelDetails.ChannelDetailsVisible;
            }

            if (ChannelDetails.Visibility == Visibility.Visible)
            {
                // The strip grid shrinks by the details height. For example, a details height of
                // 400 leaves 997 - 400 = 597. When details are hidden, the grid gets back the full
                // 997.
                StripsViewPanelGrid.Height = 997 - ChannelDetails.Height;
                // Opening details also closes the side bar popouts and the solo menu.
                TheChannelViewSideBar.ClosePopouts();
                MenuPanel.CloseSoloMenu();
            }
            else
            {
                StripsViewPanelGrid.Height = 997;
            }
        }

        private void OutputTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is PriroraButton button)
            {
                // The button's context menu opens to its left, anchored on the button.
                button.ContextMenu.Placement = PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
            // Checked is toggled whatever the sender is. ContextMenu_OnClosed resets it to false
            // when the menu closes.
            this.OutputTypeButton.Checked = !this.OutputTypeButton.Checked;
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            this.OutputTypeButton.Checked = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys rejected by KeyPressedChecker are marked handled and never reach the base
            // window's key handling.
            if (KeyPressedChecker.KeyIsInvalid(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// The screens that can be shown on the external window
        /// </summary>
        public enum ExternalScreen
        {
            /// <summary>
            /// None is 0 and is the initial value of m_externalScreen, meaning nothing is sent to
            /// the external window.
            /// </summary>
            None = 0,
            Overview = 1,
            Automation = 2,
            Effects = 3,
        }
    }
}
