/*
 * Lays out one strip whose row heights are driven by two dependency properties, ZoomMode and
 * OverviewMeterIsExpanded, through change callbacks that rerun UpdateZoomMode or UpdateMeterRows.
 * When the DataContext becomes a GroupContextOutlineAttribute, the control subscribes to its
 * DSPDeallocated state and inserts or removes a lazily built TreeNodeEventArgsOutlineAttribute
 * overlay as that state turns on or off. Focus, touch and left mouse input all lead to
 * SelectChannelBar, which selects through the view model or the selection manager depending on the
 * main window's link mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GUIUtils.Images;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.ViewModel;


namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    public partial class FunctionSetOutlineAttribute : UserControl, ISelectionStrip
    {
        /// <summary>
        /// Backing field for the explicitly implemented ISelectionStrip.SelectionManager; it is
        /// assigned from outside and read only by SelectChannelBar when link mode is not Inactive.
        /// </summary>
        ISelectionManager  _selectionManager;
        ISelectionManager  ISelectionStrip.SelectionManager
        {
            get { return _selectionManager; }
            set { _selectionManager = value; }
        }
        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (DataContext as GroupContextOutlineAttribute)?.GlobalStripControlsSelectSwitch;
        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

        private GroupContextOutlineAttribute ChannelBarViewModel
        {
            get { return _channelBarViewModel; }
            set { _channelBarViewModel = value; }
        }
        GroupContextOutlineAttribute _channelBarViewModel;

        /// <summary>
        /// Created on first need by UpdateDspDeallocatedControl and then kept, so one instance is
        /// moved in and out of outputEnabled rather than rebuilt.
        /// </summary>
        TreeNodeEventArgsOutlineAttribute _dspDeallocatedControl;
        /// <summary>
        /// True while the overlay sits in outputEnabled.Children; Insert and Remove run only when
        /// the state differs from it, so the element is never inserted twice or removed when
        /// absent.
        /// </summary>
        bool _isDspDeallocatedControlShown;

        static readonly double s_dspDeallocatedControlStdWidth = 24;
        static readonly double s_dspDeallocatedControlZoomModeWidth = 46;
        static readonly double s_dspDeallocatedControlStdHeight = 182;
        static readonly double s_dspDeallocatedControlZoomModeHeight = 358;

        static readonly double s_signalMeterHeight = 46;
        static readonly double s_signalMeterZoomModeHeight = 90;
        static readonly double s_signalMeterExpandedHeight = 120;
        static readonly double s_signalMeterZoomModeExpandedHeight = 241;

        /// <summary>
        /// Shared fixed row heights named by their pixel value; the zoomed layout mostly uses about
        /// double, such as 14 becoming 28 or 43 becoming 86.
        /// </summary>
        static readonly GridLength s_grindLength0Pt = new GridLength(0);
        static readonly GridLength s_grindLength4Pt = new GridLength(4);
        static readonly GridLength s_grindLength8Pt = new GridLength(8);
        static readonly GridLength s_grindLength11Pt = new GridLength(11);
        static readonly GridLength s_grindLength12Pt = new GridLength(12);
        static readonly GridLength s_grindLength16Pt = new GridLength(16);
        static readonly GridLength s_grindLength22Pt = new GridLength(22);
        static readonly GridLength s_grindLength26Pt = new GridLength(26);
        static readonly GridLength s_grindLength92Pt = new GridLength(92);
        static readonly GridLength s_grindLength47Pt = new GridLength(47);
        static readonly GridLength s_grindLength28Pt = new GridLength(28);
        static readonly GridLength s_grindLength14Pt = new GridLength(14);
        static readonly GridLength s_grindLength86Pt = new GridLength(86);
        static readonly GridLength s_grindLength43Pt = new GridLength(43);

        static readonly GridLength s_overviewChannelBarExpandedMetersRowHeight = new GridLength(121);
        static readonly GridLength s_overviewChannelBarExpandedMetersRowZoomModeHeight = new GridLength(240);

        /// <summary>
        /// Property callbacks do not fire for the registered default of false, which is why the
        /// constructor sets the standard heights itself; any later ZoomMode change reruns
        /// UpdateZoomMode.
        /// </summary>
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register("ZoomMode", typeof (bool), typeof (FunctionSetOutlineAttribute), new PropertyMetadata(false, (o, e) => ((FunctionSetOutlineAttribute)o).UpdateZoomMode()));
        public static readonly DependencyProperty OverviewMeterIsExpandedProperty = DependencyProperty.Register("OverviewMeterIsExpanded", typeof (bool), typeof (FunctionSetOutlineAttribute), new PropertyMetadata(false, (o, e) => ((FunctionSetOutlineAttribute) o).UpdateMeterRows()));

        public bool ZoomMode
        {
            get { return (bool) GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        /// <summary>
        /// Sets the four rows that depend only on ZoomMode, then reruns UpdateMeterRows because its
        /// heights depend on ZoomMode too, and resizes the overlay so a visible one follows the new
        /// layout.
        /// </summary>
        void UpdateZoomMode()
        {
            windowCollection.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            previousNode.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            colorHandle.Height = ZoomMode ? s_grindLength28Pt : s_grindLength14Pt;
            childOutput.Height = ZoomMode ? s_grindLength26Pt : s_grindLength12Pt;
            UpdateMeterRows();
            ResizeDspDeallocatedControl();
        }

        public bool OverviewMeterIsExpanded
        {
            get { return (bool) GetValue(OverviewMeterIsExpandedProperty); }
            set { SetValue(OverviewMeterIsExpandedProperty, value); }
        }

        void UpdateMeterRows()
        {
            previousUri.Margin = ZoomMode ? new Thickness(3, 2, 3, 0) : new Thickness(2, 1, 2, 0);

            // Expanded: the meter row takes the space and the five rows below collapse to zero;
            // with ZoomMode also true that gives 240 for the row and 241 for the meter.
            if (OverviewMeterIsExpanded)
            {

                variableCache.Height = ZoomMode ? s_overviewChannelBarExpandedMetersRowZoomModeHeight : s_overviewChannelBarExpandedMetersRowHeight;
                previousUri.Height = ZoomMode ? s_signalMeterZoomModeExpandedHeight : s_signalMeterExpandedHeight;
                windowCount.Height = filterCollection.Height = outputID.Height = categoryEnabled.Height = parentAddress.Height = s_grindLength0Pt;
                // Returning here keeps the collapsed sizes below from overwriting the zero
                // heights.
                return;
            }
            // The collapsed standard layout gives 47, 46, 8, 8, 4, 11 and 43 in the order of these
            // assignments; zoomed gives 92, 90, 16, 16, 8, 22 and 86.
            variableCache.Height = ZoomMode ? s_grindLength92Pt : s_grindLength47Pt;
            previousUri.Height = ZoomMode ? s_signalMeterZoomModeHeight : s_signalMeterHeight;
            windowCount.Height = ZoomMode ? s_grindLength16Pt : s_grindLength8Pt;
            filterCollection.Height = ZoomMode ? s_grindLength16Pt : s_grindLength8Pt;
            outputID.Height = ZoomMode? s_grindLength8Pt : s_grindLength4Pt;
            categoryEnabled.Height = ZoomMode ? s_grindLength22Pt : s_grindLength11Pt;
            parentAddress.Height = ZoomMode ? s_grindLength86Pt : s_grindLength43Pt;
        }

        /// <summary>
        /// Applies the heights UpdateZoomMode and UpdateMeterRows would give with both flags false,
        /// since the property callbacks never run for those defaults.
        /// </summary>
        public FunctionSetOutlineAttribute()
        {
            InitializeComponent();
            parentAddress.Height = s_grindLength43Pt;
            childOutput.Height = s_grindLength12Pt;

            windowCount.Height = s_grindLength8Pt;
            outputID.Height = s_grindLength4Pt;
            categoryEnabled.Height = s_grindLength11Pt;

            variableCache.Height = s_grindLength47Pt;
            previousUri.Height = s_signalMeterHeight;

            previousNode.Height = s_grindLength14Pt;
            colorHandle.Height = s_grindLength14Pt;
            windowCollection.Height = s_grindLength14Pt;
            filterCollection.Height = s_grindLength8Pt;

            DataContextChanged += OverviewChannelBar_DataContextChanged;

        }

        void OverviewChannelBar_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a GroupContextOutlineAttribute is acted on; any other DataContext, null
            // included, leaves the current view model and its subscription in place.
            var dataContextAsChannelBarViewModel = DataContext as GroupContextOutlineAttribute;
            
            if (dataContextAsChannelBarViewModel != null)
            {
                if (ChannelBarViewModel != null)
                {
                    ChannelBarViewModel.DSPDeallocated.BoolStateChanged -= DSPDeallocated_BoolStateChanged;
                }
                ChannelBarViewModel = dataContextAsChannelBarViewModel;
                // The handler on the previous view model is removed before it is added to the new one.
                ChannelBarViewModel.DSPDeallocated.BoolStateChanged += DSPDeallocated_BoolStateChanged;
                // Brings the overlay in line with the new view model's current state at once,
                // instead of waiting for its next change event.
                UpdateDspDeallocatedControl();
            }
        }

        private void DSPDeallocated_BoolStateChanged(object o, EventArgs args)
        {
            UpdateDspDeallocatedControl();
        }

        /// <summary>
        /// Builds the overlay on the first call with a view model, then acts only when the view
        /// model's state and _isDspDeallocatedControlShown differ.
        /// </summary>
        void UpdateDspDeallocatedControl()
        {
            if (ChannelBarViewModel == null) { return; }
            
            if (_dspDeallocatedControl == null)
            {
                // The size copied here from outputEnabled is replaced by
                // ResizeDspDeallocatedControl before the first insertion.
                var ucDSPDeallocatedControl = new TreeNodeEventArgsOutlineAttribute
                {
                    Width = outputEnabled.Width, Height = outputEnabled.Height, ZoomMode = ZoomMode
                };

                _dspDeallocatedControl = ucDSPDeallocatedControl;
            }

            var dspDeallocated = ChannelBarViewModel.DSPDeallocated.BoolLedState;

            if (dspDeallocated && !_isDspDeallocatedControlShown)
            {
                // Resizing before the insert gives the overlay the sizes for the current ZoomMode,
                // which may have changed while the state was off and resizing was skipped.
                ResizeDspDeallocatedControl();
                outputEnabled.Children.Insert(0, _dspDeallocatedControl);
                _isDspDeallocatedControlShown = true;
            }
            else if (!dspDeallocated && _isDspDeallocatedControlShown)
            {
                outputEnabled.Children.Remove(_dspDeallocatedControl);
                _isDspDeallocatedControlShown = false;
            }
        }

        /// <summary>
        /// Does nothing without a view model, with the state off, or before the overlay exists;
        /// otherwise sets 46 by 358 when zoomed or 24 by 182 otherwise, and passes ZoomMode on so
        /// the overlay's icon switches too.
        /// </summary>
        void ResizeDspDeallocatedControl()
        {
            if (ChannelBarViewModel == null || !ChannelBarViewModel.DSPDeallocated.BoolLedState || _dspDeallocatedControl == null) { return; }
            
            _dspDeallocatedControl.SetValue(WidthProperty, ZoomMode ? s_dspDeallocatedControlZoomModeWidth : s_dspDeallocatedControlStdWidth);
            _dspDeallocatedControl.SetValue(HeightProperty, ZoomMode ? s_dspDeallocatedControlZoomModeHeight : s_dspDeallocatedControlStdHeight);
            _dspDeallocatedControl.SetValue(TreeNodeEventArgsOutlineAttribute.ZoomModeProperty, ZoomMode);
        }

        /// <summary>
        /// With link mode Inactive the bar's own view model sends OverviewBarSelect; in any other
        /// mode selection goes through the selection manager, which receives this strip.
        /// </summary>
        void SelectChannelBar()
        {
            PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is FunctionScopeOutlineAttribute);
            if(((FunctionScopeOutlineAttribute) Application.Current.MainWindow.DataContext).OverviewScreenControlsLinkMode.Value == PRIRORA.NetworkTypes.Enums.PathLinkMode.Inactive)
            {
                (DataContext as GroupContextOutlineAttribute)?.OverviewBarSelect.SendOn();
            }
            else
            {
                // The cast reaches SelectionManager, which is implemented explicitly and so is not
                // visible on this type directly.
                SelectionManagerExtensions.PerformManagedSelection(((ISelectionStrip) this).SelectionManager, this);
            }
        }

        void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e) { SelectChannelBar(); }
        void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e) { SelectChannelBar(); }
        void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse events promoted from stylus or touch carry a StylusDevice; skipping them keeps
            // one touch, already handled by the PreviewTouchDown handler, from selecting twice.
            if (e.StylusDevice != null) return;
            SelectChannelBar();
        }
    }
}
