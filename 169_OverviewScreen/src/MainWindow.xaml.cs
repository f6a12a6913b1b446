/*
 * Code-behind for the overview window, which serves as the ISelectionManager for the banks in
 * BanksPanel. The constructor reads fallback screen dimensions from application resources. On
 * load, the window hides itself and publishes its native handle through the OverviewHandle
 * assigner variable. ShowWhenFrontPanelLoaded shows the window again once FPLoaded turns true.
 * Grid size changes recompute how many sample-sized banks fit and store that in the view model's
 * ScreenBanksSizeNumber.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.ViewModel.Channel;
using PRIRORA.Utils;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.WpfCustomControls;

namespace OverviewScreen
{
    public partial class MainWindow : ISelectionManager
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OverviewScreen.MainWindow", SourceLevels.Information);

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        private readonly AssignerVariable<IntPtr> m_screenHandleVar;

        /// <summary>
        /// Fallback size used when the grid reports a non-positive size; each stays 0 when its
        /// Live.ScreenWidth or Live.ScreenHeight resource is absent.
        /// </summary>
        private readonly double m_maxScreenWidth;
        private readonly double m_maxScreenHeight;

        private ISelectionStrip m_lastSelectedStrip;

        public MainWindow() {
            InitializeComponent();

            m_screenHandleVar = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.UiDisplayMisc);
            if (Application.Current.Resources.Contains("Live.ScreenWidth")) {
                // The unboxing cast throws InvalidCastException if the resource is not a double.
                m_maxScreenWidth = (double) Application.Current.Resources["Live.ScreenWidth"];
            }

            if (Application.Current.Resources.Contains("Live.ScreenHeight")) {
                m_maxScreenHeight = (double) Application.Current.Resources["Live.ScreenHeight"];
            }

            SelectionManagerExtensions.ConfigureManagedStrips(this);
        }

        public bool ZoomMode {
            get => (bool) GetValue(ZoomModeProperty);
            set => SetValue(ZoomModeProperty, value);
        }

        /// <summary>
        /// Only children of BanksPanel that implement ISelectionBank count as banks; other children
        /// are skipped.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks => BanksPanel.Children.OfType<ISelectionBank>();

        ISelectionStrip ISelectionManager.LastSelectedStrip {
            get => m_lastSelectedStrip;
            set => m_lastSelectedStrip = value;
        }
        private AssignerVariable<bool> m_frontPanelLoadedVar;

        public void ShowWhenFrontPanelLoaded() {
            // Each call creates another variable and subscription; the window is not shown here,
            // only when FPLoaded reports true.
            m_frontPanelLoadedVar = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.UiDisplayMisc);
            m_frontPanelLoadedVar.OnValueChanged += FrontPanelLoaded_ValueChanged;
        }

        private void FrontPanelLoaded_ValueChanged(string s, bool p) {
            if (p) {
                // Show is queued through the window's Dispatcher rather than called directly, so
                // it runs on the thread that owns the window; false values do nothing.
                Dispatcher.BeginInvoke(new Action(Show));
            }
        }

        // Once window is loaded, we try to take window handle and try to log it into assigner context.
        // This window handle will be used to send messages to Tempest infrastructure/modal dialog window.
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            var hWnd = new WindowInteropHelper(this).Handle;
            // Those window messages are not handled by InfraStructure window so there is no use,
            // to send any message that's why to hide modal dialog window, instead of send message to Infrastructure window
            // we can force hide modal dialog window.
            User32.ShowWindow(hWnd, User32.ShowWindowCommand.SW_HIDE);
            // The handle is published only after the window is hidden.
            m_screenHandleVar.Value = hWnd;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (DataContext is OverviewScreenVM snapshots) {
                // Each change to an OverviewScreenVM context adds one LinkMode_ValueChanged
                // subscription on that model.
                snapshots.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
            }
        }

        private void LinkMode_ValueChanged(object sender, EventArgs e) {
            // Switching to Panel link mode forgets the last selected strip; other modes keep it.
            if (DataContext is OverviewScreenVM snapshots && snapshots.OverviewScreenControlsLinkMode.Value == PathLinkMode.Panel) {
                ((ISelectionManager) this).LastSelectedStrip = null;
            }
        }

        private void BankControls_OnSizeChanged(object sender, SizeChangedEventArgs e) {
            if (DataContext is OverviewScreenVM snapshots) {
                // The width available to banks excludes the side column.
                double actualWidth = ScreenBankMainGrid.ActualWidth - SideColumn.ActualWidth;
                double actualHeight = ScreenBankMainGrid.ActualHeight;

                if (ScreenBankMainGrid.ActualWidth <= 0.0 || ScreenBankMainGrid.ActualHeight <= 0.0) {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "OverviewGrid size incorrect value: OverviewGrid Height {0}, OverviewGrid Width {1}. Set to default",
                        ScreenBankMainGrid.ActualHeight, ScreenBankMainGrid.ActualWidth);
                    // When the grid has a non-positive size, the resource screen size replaces
                    // both dimensions, including the side column's share.
                    actualWidth = m_maxScreenWidth;
                    actualHeight = m_maxScreenHeight;
                }

                // A zero sample size would make the division yield infinity or NaN, so the count
                // is left unchanged instead.
                if (SampleControl.ActualWidth <= 0.0 || SampleControl.ActualHeight <= 0.0) {
                    s_trace.TraceEvent(TraceEventType.Warning, 0,
                        "OverviewChannelGroupSampleControl size incorrect value: OverviewChannelGroupSampleControl Height {0}, OverviewChannelGroupSampleControl Width {1}.Screen bank number can't be updated",
                        SampleControl.ActualHeight, SampleControl.ActualWidth);
                    return;
                }

                // Example: grid 1200 wide with a 200 side column and a 240 by 300 sample in a 700
                // high grid gives Floor(1000/240)=4 by Floor(700/300)=2.
                snapshots.ScreenBanksSizeNumber = new Size(Math.Floor(actualWidth / SampleControl.ActualWidth), Math.Floor(actualHeight / SampleControl.ActualHeight));
            }
        }

        private void OutputTypeButton_OnClick(object sender, RoutedEventArgs e) {
            if (sender is PriroraButton button) {
                // Opens the clicked button's context menu to its left; a button with no
                // ContextMenu throws NullReferenceException here.
                button.ContextMenu.Placement = PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }

            // Toggles the named OutputTypeButton whatever the sender; ContextMenu_OnClosed later
            // resets it to false.
            OutputTypeButton.Checked = !OutputTypeButton.Checked;
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e) {
            OutputTypeButton.Checked = false;
        }

        /// <inheritdoc />
        protected override void OnKeyDown(KeyEventArgs e) {
            // Keys that KeyPressedChecker rejects are marked handled and never reach the base
            // window's key handling.
            if (KeyPressedChecker.KeyIsInvalid(e)) {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
