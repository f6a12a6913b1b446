/*
 * Lays out one overview channel strip and makes it selectable. A zoom change resizes the zoom-only
 * rows and then re-runs the meter arrangement and the overlay sizing. An expand change re-runs
 * only the meter arrangement. Once the data context is a channel bar view model, the strip follows
 * its DSPDeallocated LED and adds or removes an overlay control on the overlay canvas as that
 * state flips. Focus, touch and real mouse presses all call one selection routine, which either
 * signals the view model or hands the strip to the selection manager, depending on the main
 * window's link mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ViewModel.Channel;
using PRIRORA.GUIUtils.Images;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    // ReSharper disable once StyleCop.SA1652
    public partial class ToolbarInvokerDriveConverter : ISelectionStrip
    {
        #region Constants

        /// <summary>
        /// Overlay width in device-independent pixels, 24 normally and 46 when zoomed, with 182 and
        /// 358 as the matching heights; these sizes are applied only while the overlay is shown.
        /// </summary>
        private static readonly double s_dspDeallocatedControlStdWidth = 24;
        private static readonly double s_dspDeallocatedControlZoomModeWidth = 46;

        // Changed for SSSW-1375.
        private static readonly double s_dspDeallocatedControlStdHeight = 182;
        private static readonly double s_dspDeallocatedControlZoomModeHeight = 358;
        
        /// <summary>
        /// Meter heights for the four combinations of zoom and expansion: 46 or 90 collapsed, 120
        /// or 241 expanded, each just under the row that holds it (47, 92, 121, 240).
        /// </summary>
        private static readonly double s_signalMeterHeight = 46;
        private static readonly double s_signalMeterZoomModeHeight = 90;
        private static readonly double s_signalMeterExpandedHeight = 120;
        private static readonly double s_signalMeterZoomModeExpandedHeight = 241;

        /// <summary>
        /// Shared row heights; zoom mostly doubles a row, for example 14 to 28, 11 to 22 and 43 to
        /// 86, with 12 to 26 and 47 to 92 as the uneven cases.
        /// </summary>
        private static readonly GridLength s_grindLength0Pt = new GridLength(0);
        private static readonly GridLength s_grindLength4Pt = new GridLength(4);
        private static readonly GridLength s_grindLength8Pt = new GridLength(8);
        private static readonly GridLength s_grindLength11Pt = new GridLength(11);
        private static readonly GridLength s_grindLength12Pt = new GridLength(12);
        private static readonly GridLength s_grindLength16Pt = new GridLength(16);
        private static readonly GridLength s_grindLength22Pt = new GridLength(22);
        private static readonly GridLength s_grindLength26Pt = new GridLength(26);
        private static readonly GridLength s_grindLength92Pt = new GridLength(92);
        private static readonly GridLength s_grindLength47Pt = new GridLength(47);
        private static readonly GridLength s_grindLength28Pt = new GridLength(28);
        private static readonly GridLength s_grindLength14Pt = new GridLength(14);
        private static readonly GridLength s_grindLength86Pt = new GridLength(86);
        private static readonly GridLength s_grindLength43Pt = new GridLength(43);

        /// <summary>
        /// Expanded meters row height, equal to the sum of the rows it replaces: normal 47 + 8 + 8
        /// + 4 + 11 + 43 = 121, zoomed 92 + 16 + 16 + 8 + 22 + 86 = 240, so the strip totals 175 or
        /// 350 pixels whether or not the meter is expanded.
        /// </summary>
        private static readonly GridLength s_overviewChannelBarExpandedMetersRowHeight = new GridLength(121);
        private static readonly GridLength s_overviewChannelBarExpandedMetersRowZoomModeHeight = new GridLength(240);
        #endregion Constants
        #region Members

        /// <summary>
        /// Assigned from outside through the ISelectionStrip interface; SelectThisStrip
        /// dereferences it whenever the link mode is not Disabled, so it must be set before the
        /// strip is clicked or touched.
        /// </summary>
        private ISelectionManager _selectionManager;
        /// <summary>
        /// Kept so the LED handler can be detached from this view model when a different one
        /// becomes the data context.
        /// </summary>
        private GroupEventArgsDriveConverter _channelBarViewModel;
        /// <summary>
        /// Created on the first visibility update and reused afterwards, so showing and hiding
        /// never build a new control.
        /// </summary>
        private ReferenceTypeDriveConverter _dspDeallocatedControl;
        /// <summary>
        /// True while the overlay is a child of the canvas; it stops repeated events with the same
        /// LED state from inserting or removing the control twice.
        /// </summary>
        private bool _showDspDeallocatedControl;

        #endregion Members

        #region Dependency Properties

        /// <summary>
        /// Default false; the callback runs only when the value actually changes, so the
        /// constructor sets the normal-mode rows itself.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(bool), typeof(ToolbarInvokerDriveConverter),
                new PropertyMetadata(false, (s, e) => ((ToolbarInvokerDriveConverter)s).OnZoomModeChanged()));

        /// <summary>
        /// An expand change re-arranges only the meter and the rows it affects; _row5 to _row7 and
        /// _row9 depend on zoom alone.
        /// </summary>
        public static readonly DependencyProperty OverviewMeterIsExpandedProperty =
            DependencyProperty.Register("OverviewMeterIsExpanded", typeof(bool), typeof(ToolbarInvokerDriveConverter),
                new PropertyMetadata(false, (s, e) => ((ToolbarInvokerDriveConverter)s).ArrangeOverviewMeter()));
        #endregion Dependency Properties
        #region ISelectionStrip Members

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get { return _selectionManager; }
            set { _selectionManager = value; }
        }

        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
            => (DataContext as GroupEventArgsDriveConverter)?.GlobalStripControlsSelectSwitch;

        /// <summary>
        /// True when any touch device is over this strip or one of its children.
        /// </summary>
        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;
        #endregion ISelectionStrip Members

        #region Private Properties

        private GroupEventArgsDriveConverter ChannelBarViewModel
        {
            get
            {
                return _channelBarViewModel;
            }
            set
            {
                _channelBarViewModel = value;
            }
        }

        #endregion Private Properties
        #region C'tor

        public ToolbarInvokerDriveConverter()
        {
            InitializeComponent();

            // Starts in the collapsed, non-zoom layout, the same values the two handlers would set
            // for two false properties; the meter margin is not set here and stays as the markup
            // defines it until a property changes.
            _row1.Height = s_grindLength8Pt;
            _row2.Height = s_grindLength8Pt;
            _row3.Height = s_grindLength4Pt;
            _row4.Height = s_grindLength11Pt;
            _metersRow.Height = s_grindLength47Pt;
            _overviewMeter.Height = s_signalMeterHeight;
            _row5.Height = s_grindLength14Pt;
            _row6.Height = s_grindLength14Pt;
            _row7.Height = s_grindLength14Pt;
            _row8.Height = s_grindLength43Pt;
            _row9.Height = s_grindLength12Pt;
            
            // The overlay logic starts from this event; until a channel bar view model arrives,
            // both overlay methods return early.
            DataContextChanged += OverviewChannelBar_DataContextChanged;
        }
        #endregion C'tor
        #region Overview Channel Strip Setup

        /// <summary>
        /// ZoomMode Handler.
        /// </summary>

        private void OnZoomModeChanged()
        {
            // These rows depend only on zoom, so they are set here and not in
            // ArrangeOverviewMeter; with zoom on they become 28, 28, 28 and 26.
            _row5.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            _row6.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            _row7.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            _row9.Height = ZoomMode ? s_grindLength26Pt : s_grindLength12Pt;

            // The meter and the other rows depend on both properties, so the shared arrangement
            // runs next, then the overlay resize, which does nothing while the overlay is hidden.
            ArrangeOverviewMeter();
            UpdateDspDeallocatedControl();
        }
        #endregion Overview Channel Strip Setup

        #region Dependency Properties

        /// <summary>
        /// Gets or sets a value indicating whether [zoomed view us active].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [zoomed view us active]; otherwise, <c>false</c>.
        /// </value>
        public bool ZoomMode
        {
            get { return (bool)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public bool OverviewMeterIsExpanded
        {
            get { return (bool)GetValue(OverviewMeterIsExpandedProperty); }
            set { SetValue(OverviewMeterIsExpandedProperty, value); }
        }
        #endregion Dependency Properties
        #region Overview Meter Layout
        /// <summary>
        /// Arranges the Overview Meter.
        /// </summary>
        private void ArrangeOverviewMeter()
        {
            // The margin grows with zoom, from 2,1,2,0 to 3,2,3,0, and is set whether or not the
            // meter is expanded.
            _overviewMeter.Margin = ZoomMode
                ? new Thickness(3, 2, 3, 0)
                : new Thickness(2, 1, 2, 0);

            // SSSW-1323:The order in which the controls and rows are set below has to be deliberate,
            // otherwise the overview meters grow more than their container and clips them
            if (OverviewMeterIsExpanded)
            {
                // Expanded, zoom off: a 121 row holds a 120 meter, and the five rows below become
                // zero, keeping the 175 total.
                _metersRow.Height = ZoomMode
                    ? s_overviewChannelBarExpandedMetersRowZoomModeHeight
                    : s_overviewChannelBarExpandedMetersRowHeight;

                _overviewMeter.Height = ZoomMode 
                    ? s_signalMeterZoomModeExpandedHeight 
                    : s_signalMeterExpandedHeight;

                _row8.Height =
                    _row4.Height =
                        _row3.Height =
                            _row1.Height =
                                _row2.Height =
                                    s_grindLength0Pt;
            }
            else
            {
                // Collapsed: the rows go back to their normal or zoomed heights, for example zoom
                // on gives a 92 row holding a 90 meter and _row8 at 86.
                _metersRow.Height = ZoomMode ? s_grindLength92Pt : s_grindLength47Pt;
                _overviewMeter.Height = ZoomMode ? s_signalMeterZoomModeHeight : s_signalMeterHeight;

                _row1.Height = ZoomMode ? s_grindLength16Pt : s_grindLength8Pt;
                _row2.Height = ZoomMode ? s_grindLength16Pt : s_grindLength8Pt;
                _row3.Height = ZoomMode ? s_grindLength8Pt : s_grindLength4Pt;
                _row4.Height = ZoomMode ? s_grindLength22Pt : s_grindLength11Pt;
                _row8.Height = ZoomMode ? s_grindLength86Pt : s_grindLength43Pt;
            }
        }
        #endregion Overview Meter Layout

        #region General Stuff

        /// <summary>
        /// DataContext Changed Handler.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OverviewChannelBar_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a channel bar view model is acted on; a null or other data context leaves the
            // previous view model and its subscription as they were.
            if (DataContext is GroupEventArgsDriveConverter channelBarViewModel)
            {
                if (ChannelBarViewModel != null)
                    ChannelBarViewModel.DSPDeallocated.BoolLedStateChanged -= DSPDeallocated_BoolLedStateChanged;
                ChannelBarViewModel = channelBarViewModel;
                // The handler is removed from the previous view model before it is added here.
                ChannelBarViewModel.DSPDeallocated.BoolLedStateChanged += DSPDeallocated_BoolLedStateChanged;

                // Matches the overlay to the new view model's current LED state at once instead of
                // waiting for its next change.
                UpdateDspDeallocatedControlVisibility();
            }
        }

        private void DSPDeallocated_BoolLedStateChanged(object sender, System.EventArgs e) => UpdateDspDeallocatedControlVisibility();

        private void UpdateDspDeallocatedControlVisibility()
        {
            if (ChannelBarViewModel == null)
            {
                return;
            }

            if (_dspDeallocatedControl == null)
            {
                // The first size comes from the canvas and is replaced by the zoom-dependent size
                // when the overlay is first shown.
                var newDspDeallocatedControl = new ReferenceTypeDriveConverter
                {
                    Width = _overlayCanvas.Width,
                    Height = _overlayCanvas.Height,
                    ZoomMode = ZoomMode
                };

                _dspDeallocatedControl = newDspDeallocatedControl;
            }

            // Only a change between hidden and shown touches the canvas; two LED-on events in a
            // row insert the control once.
            var showDSPDeAllocatedControl = ChannelBarViewModel.DSPDeallocated.BoolLedState;
            if (showDSPDeAllocatedControl && !_showDspDeallocatedControl)
            {
                // Sizing runs before insertion so the overlay appears at the current zoom size;
                // its checks pass here because the LED state is on.
                UpdateDspDeallocatedControl();
                // Index 0 puts the overlay first among the canvas children, so later children draw
                // over it.
                _overlayCanvas.Children.Insert(0, _dspDeallocatedControl);
                _showDspDeallocatedControl = true;
            }
            else if (!showDSPDeAllocatedControl && _showDspDeallocatedControl)
            {
                _overlayCanvas.Children.Remove(_dspDeallocatedControl);
                _showDspDeallocatedControl = false;
            }
        }
        #endregion General Stuff
        #region Other Stuff

        private void UpdateDspDeallocatedControl()
        {
            // Resizing is skipped while the overlay is hidden or not yet created; a zoom change
            // made then is applied when the visibility method shows it.
            if (ChannelBarViewModel == null || !ChannelBarViewModel.DSPDeallocated.BoolLedState ||
                _dspDeallocatedControl == null)
            {
                return;
            }

            // With zoom on the overlay becomes 46 by 358, with zoom off 24 by 182; its own
            // ZoomMode is then forwarded so its icon switches too.
            _dspDeallocatedControl.SetValue(WidthProperty, ZoomMode
                ? s_dspDeallocatedControlZoomModeWidth
                : s_dspDeallocatedControlStdWidth);

            _dspDeallocatedControl.SetValue(HeightProperty, ZoomMode
                ? s_dspDeallocatedControlZoomModeHeight
                : s_dspDeallocatedControlStdHeight);

            _dspDeallocatedControl.SetValue(ReferenceTypeDriveConverter.ZoomModeProperty, ZoomMode);
        }
        #endregion Other Stuff
        private void SelectThisStrip()
        {
            // The main window's data context must be the overview view model; otherwise the cast
            // on the next line fails.
            PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is ContextTableDriveConverter);
            var networkDatabaseStatus = ((ContextTableDriveConverter)Application.Current.MainWindow.DataContext).OverviewScreenControlsLinkMode.Value;
            // With linking disabled the strip signals its own select control and skips the
            // selection manager; a data context of another type makes this a no-op.
            if (networkDatabaseStatus == PathLinkMode.Disabled)
            {
                (DataContext as GroupEventArgsDriveConverter)?.OverviewBarSelect.SendOn();
                return;
            }

            // CB-34860: Use the selection manager's method to perform the selection of this strip,
            // which includes some hack logic for that rule that the mouse up behind a menu causes a false touch press in a multitouch environment.
            ((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
        }

        private void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e) => SelectThisStrip();

        /// <summary>
        /// Touch-down selects here, and the mouse handler below ignores touch-promoted presses, so
        /// one touch selects the strip only once.
        /// </summary>
        private void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e) => SelectThisStrip();

        private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Do nothing if this is a touch event mouse emulation.
            if (e.StylusDevice != null)
                return;

            SelectThisStrip();
        }
    }
    }
