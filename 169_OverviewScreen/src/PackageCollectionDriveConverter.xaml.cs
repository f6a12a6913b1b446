using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace OverviewScreen
{
    /// <summary>
    /// MainWindow class
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Many classes needed.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public partial class PackageCollectionDriveConverter : FrontPanelWindow, ISelectionManager
    {
        //Trace source to log messages
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Assigner instance should not be disposed.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Version does not have IDisposable.")]
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "OverviewScreen.MainWindow", SourceLevels.Information);

        /// <summary>
        /// Zoom mode DP
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register(nameof(ZoomMode), typeof(bool), typeof(PackageCollectionDriveConverter),
                new PropertyMetadata(false));

        /// <summary>
        /// Zoom mode for buttons
        /// </summary>
        public bool ZoomMode
        {
            get => (bool)GetValue(ZoomModeProperty);
            set => SetValue(ZoomModeProperty, value);
        }

        /// <summary>
        /// Banks enumerable.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            // Only children of the wrap panel that implement ISelectionBank count as banks, and
            // they are read fresh on each access, so banks added or removed later are seen without
            // re-registration.
            get { return this.WrapPanelBankTextStrips.Children.OfType<ISelectionBank>(); }
        }

        /// <summary>
        /// Assigner variable holding the handle to this window
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
            Justification = "AssignerVariable should not be disposed.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Version does not have IDisposable.")]
        private readonly AssignerVariable<IntPtr> _instanceVariable;

        /// <summary>
        /// Screen width configured for live mode.
        /// </summary>
        private readonly double _currentWidthInLive;

        /// <summary>
        /// Screen height configured for live mode.
        /// </summary>
        private readonly double _currentHeightInLive;

        /// <summary>
        /// Assigner variable to share changes between windows.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
            Justification = "AssignerVariable should not be disposed.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Version does not have IDisposable.")]
        private AssignerVariable<bool> _nameVariable;

        /// <summary>
        /// Last selected strip.
        /// </summary>
        private ISelectionStrip _lastSelectedStrip;

        /// <summary>
        /// Gets or sets last selected stip.
        /// </summary>
        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get => _lastSelectedStrip;
            set => _lastSelectedStrip = value;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public PackageCollectionDriveConverter()
        {
            // InitializeComponent must run first so that the named elements exist before
            // ConfigureManagedStrips uses the window.
            InitializeComponent();
            _instanceVariable = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.FrontPanel);
            // Without these resources the live size fields stay at 0, so the size fallback would
            // produce a width or height of 0.
            if (Application.Current.Resources.Contains("Live.ScreenWidth"))
            {
                // The cast throws if the resource is present but is not boxed as a double.
                _currentWidthInLive = (double)Application.Current.Resources["Live.ScreenWidth"];
            }

            if (Application.Current.Resources.Contains("Live.ScreenHeight"))
            {
                _currentHeightInLive = (double)Application.Current.Resources["Live.ScreenHeight"];
            }

            this.ConfigureManagedStrips();
        }

        /// <summary>
        /// Configure a trigger in the assigner layer.
        /// </summary>
        public void BatchBuildTeltanex()
        {
            // This is created here rather than in the constructor, so the window is never shown by
            // the front-panel trigger until this method has been called.
            _nameVariable = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.FrontPanel);
            _nameVariable.OnValueChanged += FrontPanelLoaded_ValueChanged;
        }

        /// <summary>
        /// Shows the window once the front panel has loaded.
        /// </summary>
        private void FrontPanelLoaded_ValueChanged(string variableName, bool isLoaded)
        {
            // A false value never hides the window again; it only prevents it from being shown.
            if (isLoaded)
            {
                // The assigner callback may arrive off the UI thread, so Show is marshalled onto
                // the dispatcher.
                Dispatcher.BeginInvoke(
                    new Action(Show));
            }
        }

        /// <summary>
        /// Loaded function to assign current window handle to given object.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // The window is hidden as soon as it has a native handle and stays hidden until the
            // front-panel-loaded trigger calls Show.
            User32.ShowWindow(handle, User32.ShowWindowCommand.SW_HIDE);
            // The handle is published only after hiding, so other windows never receive a handle
            // to a window that is still visible.
            _instanceVariable.Value = handle;
        }

        /// <summary>
        /// DataContextChanged function
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ContextTableDriveConverter previousViewModel)
            {
                previousViewModel.OverviewScreenControlsLinkMode.ValueChanged -= LinkMode_ValueChanged;
            }

            if (DataContext is ContextTableDriveConverter viewModelAsScreenSelector)
            {
                // A new handler is attached on every change of view model, after the handler on
                // the previous one has been detached.
                viewModelAsScreenSelector.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
            }
        }

        /// <summary>
        /// Clears the last selected strip when the link mode is switched off.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            // The selection is cleared only for OFF; other link modes keep the last selected
            // strip.
            if (DataContext is ContextTableDriveConverter viewModelAsScreenSelector &&
                viewModelAsScreenSelector.OverviewScreenControlsLinkMode.Value == PathLinkMode.Disabled)
            {
                ((ISelectionManager)this).LastSelectedStrip = null;
            }
        }

        /// <summary>
        /// Size of the screen has changed. Re-configure the layout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BankControls_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Layout is only recalculated when the view model is a ContextTableDriveConverter; for
            // any other data context, size changes are ignored.
            if (DataContext is ContextTableDriveConverter viewModelAsScreenSelector)
            {
                //Get banks area height and width
                var windowWidth = GridScreenSelectionArea.ActualWidth - ColumnDefinitionButtons.ActualWidth;
                // The button column's width is subtracted so that only the area the banks can use
                // is measured.
                var windowHeight = GridScreenSelectionArea.ActualHeight;

                //If height or width are not correct, get the configuration

                if (GridScreenSelectionArea.ActualWidth <= 0 || GridScreenSelectionArea.ActualHeight <= 0)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "OverviewGrid size incorrect value: OverviewGrid Height {0}, OverviewGrid Width {1}. Set to default",
                        GridScreenSelectionArea.ActualHeight,
                        GridScreenSelectionArea.ActualWidth);
                    // This falls back to the configured live screen size, which is 0 when the
                    // resources were absent.
                    windowWidth = _currentWidthInLive;
                    windowHeight = _currentHeightInLive;
                }

                //Get banks controls actual width
                var bankControlsActualWidth = ChannelGroupSampleControl.ActualWidth;
                // The hidden sample control is used as the size template for one bank; Hidden
                // keeps it in layout, so it still has a measured size.
                var bankControlsActualHeight = ChannelGroupSampleControl.ActualHeight;

                if (ChannelGroupSampleControl.ActualWidth <= 0 || ChannelGroupSampleControl.ActualHeight <= 0)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "OverviewChannelGroupSampleControl size incorrect value: OverviewChannelGroupSampleControl Height {0}, OverviewChannelGroupSampleControl Width {1}.Screen bank number can't be updated",
                        ChannelGroupSampleControl.ActualHeight,
                        ChannelGroupSampleControl.ActualWidth);
                    // This returns before dividing, so a zero sample size never produces an
                    // infinite or NaN bank count; the previous count is kept.
                    return;
                }

                // Only whole banks count, for example 1000 / 240 gives 4 columns and 600 / 250
                // gives 2 rows.
                viewModelAsScreenSelector.ScreenBanksSizeNumber = new Size(
                    Math.Floor(windowWidth / bankControlsActualWidth),
                    Math.Floor(windowHeight / bankControlsActualHeight));
            }
        }

        /// <summary>
        /// Open Context Menu for deactivate lock.
        /// TFS-64248:
        /// Update the UI Test if this functionality changes.
        /// </summary>
        /// <param name = "sender" ></ param >
        /// < param name="e"></param>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Disabling StyleCop warning for parameter names")]
        private void OutputTypeButton_OnClick(object sender, RoutedEventArgs e)
        {
            PriroraButton button = sender as PriroraButton;

            if (button != null)
            {
                // The menu opens to the left of the button, targeting the button that was clicked.
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
            // This toggles the check state on every click, even when the sender was not an
            // PriroraButton and no menu was opened.
            LockButton.Checked = !LockButton.Checked;
        }

        /// <summary>
        /// To uncheck the cirtiranium lock button whenever the context menu closed.
        /// </summary>
        /// <param name = "sender" ></ param >
        /// < param name="e"></param>
        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            // Closing the menu always clears the check, whatever the toggle above set.
            LockButton.Checked = false;
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (KeyPressedChecker.KeyIsInvalid(e))
            {
                // Keys judged invalid are swallowed here and never reach the base handler.
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
    }
}
