namespace OverviewScreen
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interop;

    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.Helper;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.Severity;
    using PRIRORA.Utils.NativeInterop.Win32;
    using PRIRORA.ViewModel.Channel;
    using PRIRORA.WpfCustomControls;

    using Application = System.Windows.Application;
    using MessageBox = System.Windows.MessageBox;
    using Size = System.Windows.Size;

    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : ISelectionManager
    {
        /// <summary>
        /// Receives this window's native handle in Window_Loaded. The variable lives at the DSP
        /// assigner location.
        /// </summary>
        private readonly AssignerVariable<IntPtr> overviewHandle;

        /// <summary>
        /// Stays 0 when the Live.ScreenWidth resource is absent, and the size fallback then yields
        /// 0 columns.
        /// </summary>
        private readonly double defaultScreenWidth;

        private readonly double defaultScreenHeight;

        /// <summary>
        /// Null until ChangeTemplate runs. Until then nothing shows the window that Window_Loaded
        /// hides.
        /// </summary>
        private AssignerVariable<bool> frontPanelLoaded;

        /// <summary>
        /// Cleared whenever the link mode switches to NoLink.
        /// </summary>
        private ISelectionStrip lastSelectedStrip;

        /// <summary>
        ///     Trace Source handling the messages when instances of this class are used.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OverviewScreen.MainWindow", SourceLevels.Information);

        /// <summary>
        /// Zoom mode switch
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public MainWindow()
        {
            this.InitializeComponent();
            this.overviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.DSP);
            // The resource must hold a double. An integer entry fails the unboxing cast and throws
            // here, in the constructor.
            if (Application.Current.Resources.Contains("Live.ScreenWidth"))
            {
                this.defaultScreenWidth = (double)Application.Current.Resources["Live.ScreenWidth"];
            }
            if (Application.Current.Resources.Contains("Live.ScreenHeight"))
            {
                this.defaultScreenHeight = (double)Application.Current.Resources["Live.ScreenHeight"];
            }

            this.ConfigureManagedStrips();
        }

        /// <summary>
        ///     Gets or sets the zoom mode.
        /// </summary>
        public bool ZoomMode
        {
            get
            {
                return (bool)this.GetValue(ZoomModeProperty);
            }

            set
            {
                this.SetValue(ZoomModeProperty, value);
            }
        }

        /// <summary>
        ///     Gets the selection banks shown on the overview.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            get
            {
                // Deferred query: only children implementing ISelectionBank count, and the panel
                // is re-read on each enumeration.
                return this.BanksPanel.Children.OfType<ISelectionBank>();
            }
        }

        /// <summary>
        ///     Gets or sets the last selected strip.
        /// </summary>
        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get
            {
                return this.lastSelectedStrip;
            }

            set
            {
                this.lastSelectedStrip = value;
            }
        }

        public void ChangeTemplate()
        {
            // Showing the window depends on this subscription. Each call creates a fresh FPLoaded
            // variable and hooks it.
            this.frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.DSP);
            this.frontPanelLoaded.OnValueChanged += this.FrontPanelLoaded_ValueChanged;
        }

        private void FrontPanelLoaded_ValueChanged(string name, bool loaded)
        {
            // Only true acts; a later false never hides the window again.
            if (loaded)
            {
                // BeginInvoke queues Show on the window's dispatcher, because a WPF window may
                // only be touched from its own thread and the notification is not assumed to
                // arrive there.
                this.Dispatcher.BeginInvoke(new Action(this.Show), null);
            }
        }

        #region event handlers

        /// <summary>
        ///     Window_LAoaded for eclips
        /// </summary>
        /// <param name="sender">object reference</param>
        /// <param name="e">Routed Event Arguments</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists once Loaded fires, so the window can be hidden and its
            // handle published here.
            WindowInteropHelper pathHandle = new WindowInteropHelper(this);
            // The window starts hidden and appears only after FPLoaded reports true.
            User32.ShowWindow(pathHandle.Handle, User32.ShowWindowCommand.SW_HIDE);
            this.overviewHandle.Value = pathHandle.Handle;
        }

        /// <summary>
        ///     Window_DataContextChanged for eclips
        /// </summary>
        /// <param name="sender">object reference</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FunctionScopeOutlineAttribute vm = this.DataContext as FunctionScopeOutlineAttribute;

            // Any other DataContext type leaves the link mode unwatched.
            if (vm != null)
            {
                vm.OverviewScreenControlsLinkMode.ValueChanged += this.LinkMode_ValueChanged;
            }
        }

        /// <summary>
        ///     LinkMode_ValueChanged for overview controller mode switch
        /// </summary>
        /// <param name="sender">object reference</param>
        /// <param name="e">event arguments</param>
        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            FunctionScopeOutlineAttribute vm = this.DataContext as FunctionScopeOutlineAttribute;
            // On NoLink the last selected strip is dropped, so the next selection starts with no
            // previous strip.
            if (vm != null && vm.OverviewScreenControlsLinkMode.Value == PathLinkMode.NoLink)
            {
                ((ISelectionManager)this).LastSelectedStrip = null;
            }
        }

        /// <summary>
        /// BankControls_OnSizeChanged
        /// </summary>
        /// <param name="sender">object reference</param>
        /// <param name="e">SizeChangedEventArgs</param>
        private void BankControls_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FunctionScopeOutlineAttribute vm = this.DataContext as FunctionScopeOutlineAttribute;
            if (vm != null)
            {
                // Despite the names, overviewHeight carries the panel width and overviewWidth its
                // height. The Size below takes them in that order, as columns then rows.
                double overviewHeight = this.BankControls.ActualWidth;
                double overviewWidth = this.BankControls.ActualHeight;

                // the overviewWidth and overviewHeight should never be 0 since we will have bars visible.
                if (this.BankControls.ActualWidth <= 0 || this.BankControls.ActualHeight <= 0)
                {
                    s_trace.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "OverviewGrid size incorrect value: OverviewGrid Height {0}, OverviewGrid Width {1}. Set to default",
                            this.BankControls.ActualHeight,
                            this.BankControls.ActualWidth);
                    overviewHeight = this.defaultScreenWidth;
                    overviewWidth = this.defaultScreenHeight;
                }

                // Counts whole bars only. A 1920x1080 panel with 60x270 bars gives Size(32, 4); a
                // width of 1900 gives 31 columns.
                vm.ScreenBanksSizeNumber = new Size(
                        Math.Floor(overviewHeight / this.ChannelBarSize.ActualWidth),
                        Math.Floor(overviewWidth / this.ChannelBarSize.ActualHeight));
            }
        }

        /// <summary>
        /// Will expand the input type menu if the type is clicked
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RoutedEventArgs  </param>
        private void OutputTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            PriroraButton typeButton = sender as PriroraButton;
            if (typeButton != null)
            {
                typeButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                typeButton.ContextMenu.PlacementTarget = typeButton;
                typeButton.ContextMenu.IsOpen = true;
            }

            // Toggles even when the sender is not a PriroraButton. ContextMenu_OnClosed sets it
            // back to unchecked.
            this.OutputType.Checked = !this.OutputType.Checked;
        }

        /// <summary>
        /// Will ensure the typr context menu is not visible if it is closed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">RoutedEventArgs  </param>
        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            // Runs however the menu closes, so the button never stays checked while the menu is
            // closed.
            this.OutputType.Checked = false;
        }

        /// <summary>
        ///     Ues to handle key press.
        /// </summary>
        /// <param name="e">KeyEventArgs</param>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Keys rejected for the live view are marked handled and skip base handling. Handlers
            // not registered for handled events never see them.
            if (KeyPressedChecker.KeyIsInvalidForLiveView(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
        #endregion
    }
}
