/*
 * Hosts the overview's bank strips in a window that starts hidden and is revealed on demand. On
 * load it hides itself and publishes its native handle through the "OverviewHandle" assigner
 * variable. Once CreateFrontPanelLoadedVariable has run, a true "FPLoaded" value makes it show
 * itself on its dispatcher. The window is also its own ISelectionManager over the banks inside
 * BanksContainer, and it forgets the last selected strip when link mode becomes Disabled. When the
 * bank area is resized it works out how many bank controls fit and passes that count to the
 * ViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using PRIRORA.ViewModel.Channel;
using PRIRORA.GUICommon;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.WpfCustomControls;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.AssignerLib;
using PRIRORA.UIFramework.Assigner;

namespace OverviewScreen
{
    public partial class MainWindow : FrontPanelWindow, ISelectionManager
    {
        /// <summary>
        /// Used by the size-change handler to warn when the grid reports a zero or negative size.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OverviewScreen.MainWindow", System.Diagnostics.SourceLevels.Information);
        /// <summary>
        /// Written once in Window_Loaded with the hidden window's HWND.
        /// </summary>
        private readonly AssignerVariable<IntPtr> m_windowHandle;
        /// <summary>
        /// Fallback sizes used when the grid has not been laid out; each stays 0.0 if its resource
        /// key is absent.
        /// </summary>
        private readonly double m_defaultScreenWidth;
        private readonly double m_defaultScreenHeight;

        public MainWindow()
        {
            InitializeComponent();

            //Initialise assigner variable.
            m_windowHandle = new AssignerVariable<IntPtr>("OverviewHandle", PRIRORA.NetworkTypes.AssignerFunctionLocation.TsmMasterOrStandalone);

            //Create a double value to hold the default value
            if (Application.Current.Resources.Contains("Live.ScreenWidth"))
            {
                // The unboxing cast throws InvalidCastException if the resource is present but not
                // a boxed double.
                m_defaultScreenWidth = (double)Application.Current.Resources["Live.ScreenWidth"];
            }

            if (Application.Current.Resources.Contains("Live.ScreenHeight"))
            {
                m_defaultScreenHeight = (double)Application.Current.Resources["Live.ScreenHeight"];
            }

            //Setup the selection management
            this.ConfigureManagedStrips();
        }

        /// <summary>
        /// Backing store for ZoomMode, defaulting to false.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(Boolean), typeof(MainWindow),
                new PropertyMetadata(false));
        public bool ZoomMode
        {
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        /// <summary>
        /// Stays null until CreateFrontPanelLoadedVariable is called, which
        /// OverviewApplication.ShowAppWindow does.
        /// </summary>
        AssignerVariable<bool> m_fpLoadedAssignerVariable;

        public void CreateFrontPanelLoadedVariable()
        {
            m_fpLoadedAssignerVariable = new AssignerVariable<bool>("FPLoaded", PRIRORA.NetworkTypes.AssignerFunctionLocation.TsmMasterOrStandalone);
            // Attaching the handler here means the window only reacts to FPLoaded after the
            // application reaches its show step.
            m_fpLoadedAssignerVariable.OnValueChanged += FpLoadedAssignerVariablevalueChanged;
        }

        void FpLoadedAssignerVariablevalueChanged(string name, bool newValue)
        {
            // A false value does nothing, so the window is never hidden again from here.
            if (newValue == true)
            {
                // We need to show this window immediately as we draw in real time and we are being told
                // to draw.
                Dispatcher.BeginInvoke(new Action(Show));
            }
        }

        /// <summary>
        /// When the window is created we get the handle and store it so that
        /// the assigner can access it to do minimise and maximise on assigner state change.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Get the windows handle 
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            //Hide the window on start up as nothing has been assigned.
            User32.ShowWindow(hwnd, User32.ShowWindowCommand.Hide);

            //Asigner variable value has changed so assigner knows about it.
            m_windowHandle.Value = hwnd;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is attached every time the context changes to a ViewModel.
            ViewModel viewModel = this.DataContext as ViewModel;
            if (viewModel != null)
            {
                viewModel.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
            }
        }

        void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            ViewModel viewModel = this.DataContext as ViewModel;
            // Only the Disabled mode clears the selection; every other link mode keeps the last
            // selected strip.
            if (viewModel != null && viewModel.OverviewScreenControlsLinkMode.Value == PRIRORA.NetworkTypes.Enums.PathLinkMode.Disabled)
            {
                ((ISelectionManager)this).LastSelectedStrip = null;
            }
        }

        /// <summary>
        /// Each read builds a fresh query over the direct children of BanksContainer, so banks
        /// added or removed later are picked up.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks { get { return BanksContainer.Children.OfType<ISelectionBank>(); } }
        /// <summary>
        /// Cleared to null by LinkMode_ValueChanged.
        /// </summary>
        ISelectionStrip ISelectionManager.LastSelectedStrip { get; set; }

        private void BankControls_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ViewModel viewModel = this.DataContext as ViewModel;
            if (viewModel != null)
            {
                double width = BanksGrid.ActualWidth;
                double height = BanksGrid.ActualHeight;


                // Before layout, ActualWidth and ActualHeight are 0, so the configured default
                // screen size is used instead.
                if (BanksGrid.ActualWidth <= 0 || BanksGrid.ActualHeight <= 0)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "OverviewGrid size incorrect value: OverviewGrid Height {0}, OverviewGrid Width {1}. Set to default",
                        BanksGrid.ActualHeight, BanksGrid.ActualWidth);
                    width = m_defaultScreenWidth;
                    height = m_defaultScreenHeight;
                }

                // Counts whole bank controls that fit in each direction. For example, a 1920x1080
                // grid with a 240x540 bank gives Size(8, 2), and a 1000-wide grid with 240-wide
                // banks gives floor(4.17) = 4.
                viewModel.ScreenBanksSizeNumber = new Size(Math.Floor(width / BanksControl.ActualWidth), Math.Floor(height / BanksControl.ActualHeight));
            }
        }

        private void OutputTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;

            if (button != null)
            {
                // The menu is anchored to the clicked button and opened to its left.
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
            
            // The toggle runs even when the sender is not an PriroraButton. ContextMenu_OnClosed then
            // forces it back to false.
            OutputTypeButton.Checked = !OutputTypeButton.Checked;
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            // Resetting here keeps the button unchecked whenever its menu is not open, however the
            // menu was dismissed.
            OutputTypeButton.Checked = false;
        }


        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Rejected keys are marked handled and never reach the base handler, so default window
            // key processing does not see them.
            if (KeyPressedChecker.KeyIsInvalidForLiveView(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
