/*
 * Shows one channel bar whose selection, recall-protect and link-mode state are dependency
 * properties that drive its look and feed two bubbling routed events. Touch, focus and left-click
 * all go through AddDeployment, which either presses the lock button or turns on the selected
 * button, depending on the main window's overview screens type. The selected button's LED change
 * then sets Selected, which highlights the LED border and raises SelectionChanged. Loaded and
 * Unloaded attach and detach a listener that copies the main window's link mode into PathLinkMode,
 * and taps on the signal meter are timed with Stopwatch to detect double taps.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.BrariTor.Views;
using PRIRORA.WpfCustomControls;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    public partial class PaneSettingsConditionInfo : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Set from the main window's OutputValueChanged whenever its value parses as a
        /// PathLinkMode.
        /// </summary>
        public static readonly DependencyProperty PathLinkModeProperty = DependencyProperty.Register("PathLinkMode",
                                                                                                           typeof (PathLinkMode),
                                                                                                           typeof (PaneSettingsConditionInfo),
                                                                                                           new PropertyMetadata(default(PathLinkMode)));

        public PathLinkMode PathLinkMode
        {
            get { return (PathLinkMode)GetValue(PathLinkModeProperty); }
            set { SetValue(PathLinkModeProperty, value); }
        }

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(PaneSettingsConditionInfo),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedPropertyChanged));

        /// <summary>
        /// Runs only when Selected actually changes value. Turning it on paints the LED border cyan
        /// and raises SelectionChanged through GenerateImage; turning it off only clears the border
        /// and raises no event.
        /// </summary>
        private static void OnSelectedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var channelBar = (PaneSettingsConditionInfo) source;
            if (channelBar.Selected)
            {
                channelBar.m_outputPatchLedBorder.Background = Brushes.Cyan;
                channelBar.GenerateImage();
            }
            else
                channelBar.m_outputPatchLedBorder.Background = Brushes.Transparent;
        }

        public bool Selected
        {
            get { return (bool) GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public static readonly DependencyProperty RecallProtectProperty =
            DependencyProperty.Register("RecallProtect", typeof(bool), typeof(PaneSettingsConditionInfo),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRecallProtectPropertyChanged));

        /// <summary>
        /// Purple background marks a recall-protected bar; clearing the flag restores a transparent
        /// background.
        /// </summary>
        private static void OnRecallProtectPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var channelBar = (PaneSettingsConditionInfo) source;
            if (channelBar.RecallProtect)
                channelBar.Background = Brushes.Purple;
            else
                channelBar.Background = Brushes.Transparent;
        }

        public bool RecallProtect
        {
            get { return (bool) GetValue(RecallProtectProperty); }
            set { SetValue(RecallProtectProperty, value); }
        }
        #endregion

        #region routed events
        /// <summary>
        /// Bubbles so that ancestor panels can handle selection of any bar inside them; it is
        /// raised by GenerateImage.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PaneSettingsConditionInfo));

        /// <summary>
        /// Raised by DisposeRegistry after the visibility LED changes.
        /// </summary>
        public static readonly RoutedEvent VisibleChangedEvent = EventManager.RegisterRoutedEvent("VisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PaneSettingsConditionInfo));
        #endregion

        #region members
        /// <summary>
        /// Touch device and timestamp of the previous touch-up on the signal meter, used together
        /// to recognise a double tap.
        /// </summary>
        private TouchDevice m_lastTouchDevice;
        private long m_timeOfFirstTouch = Stopwatch.GetTimestamp();
        /// <summary>
        /// Row heights captured once in the constructor, used to switch the signal meter row
        /// between its normal and expanded size.
        /// </summary>
        private GridLength m_gridLengthOrigHeight;
        private GridLength m_gridLengthExpanded;
        #endregion

        public PaneSettingsConditionInfo()
        {
            InitializeComponent();
            // The bar starts hidden until the visibility LED turns on.
            Visibility = Visibility.Hidden;
            // Heights are read after InitializeComponent, so the named elements need explicit
            // numeric heights in XAML. For example, inserts 100, rack 40 and stack panel 60 give
            // an expanded height of 200.
            m_gridLengthOrigHeight = new GridLength(m_insertsUniformGrid.Height);
            m_gridLengthExpanded = new GridLength(m_rackStyleGrid.Height + m_insertsUniformGrid.Height + m_fdtStackPanel.Height);
        }

        #region handlers
        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Only an LED state of exactly true shows the bar.
            Visibility = m_VisibilityLed.LedState == true ? Visibility.Visible : Visibility.Hidden;
            // VisibleChanged is raised on every LED change, even when the resulting visibility is
            // unchanged.
            DisposeRegistry();
        }

        private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            AddDeployment();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            AddDeployment();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddDeployment();
        }

        /// <summary>
        /// When the main window is a BookmarkTreeConditionInfo and its overview screens type is
        /// anything other than "Disabled", the lock button is pressed. Otherwise the selected
        /// button is turned on, which sets Selected through its LED handler.
        /// </summary>
        internal void AddDeployment()
        {
            if ((Application.Current.MainWindow is BookmarkTreeConditionInfo))
            {
                if (!((BookmarkTreeConditionInfo)Application.Current.MainWindow).m_overviewScreensType.OutputValue.Equals("Disabled"))
                    m_lockMixerTrackButton.Press();
                else
                    m_selectedBarButton.On();
            }
            else
            {
                m_selectedBarButton.On();
            }
        }

        private void m_selectedBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the button's LED into Selected, which also pushes the value out through its
            // default two-way binding.
            Selected = m_selectedBarButton.BoolLedState;
        }

        private void m_expandedButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // While the button's LED is on, the row keeps the original insert height. Otherwise it
            // grows to the summed expanded height.
            m_rowDefinitionChannelSignalMeter.Height = m_cueSiteStackPanelButton.BoolLedState ? m_gridLengthOrigHeight : m_gridLengthExpanded;
        }

        private void m_dspDeallocatedLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Collapsed rather than Hidden, so the grid also gives up its layout space.
            m_topLevelGrid.Visibility = m_fdtDeallocatedLed.LedState == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void m_channelSignalMeter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A mouse double-click toggles the same button as a double tap.
            m_cueSiteStackPanelButton.Press();
        }

        private void m_channelSignalMeter_TouchUp(object sender, TouchEventArgs e)
        {
            // A double tap counts only when both touches come from the same touch device.
            if (e.TouchDevice == m_lastTouchDevice)
            {
                // double-clicking
                var difference = Stopwatch.GetTimestamp() - m_timeOfFirstTouch;
                // Converts the system double-click time from milliseconds to Stopwatch ticks,
                // multiplying before dividing to keep precision. With a Frequency of 10,000,000
                // and 500 ms, the limit is 5,000,000 ticks.
                if (difference < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
                {
                    //double click happend in time
                    m_cueSiteStackPanelButton.Press();
                }
            }
            // Recorded after every touch-up, including a successful double tap, so a quick third
            // tap pairs with the second one and presses again.
            m_lastTouchDevice = e.TouchDevice;
            m_timeOfFirstTouch = Stopwatch.GetTimestamp();
        }

        private void m_recallProtectBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            RecallProtect = m_recallProtectBarButton.BoolLedState;
        }

        /// <summary>
        /// Paired with the removal in Unloaded. Without that removal, the main window's event would
        /// keep referencing this bar after it leaves the tree.
        /// </summary>
        private void OverviewChannelBar_OnLoaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as BookmarkTreeConditionInfo;
            if (mainWindow != null)
                mainWindow.m_overviewScreensType.OutputValueChanged += LinkMode_OnOutputValueChanged;
        }

        private void OverviewChannelBar_OnUnloaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as BookmarkTreeConditionInfo;
            if (mainWindow != null)
                mainWindow.m_overviewScreensType.OutputValueChanged -= LinkMode_OnOutputValueChanged;
        }

        private void LinkMode_OnOutputValueChanged(object sender, OutputValueChangedArgs outputValueChangedArgs)
        {
            PathLinkMode linkMode;
            // Parses the value's string form case-sensitively. A value that does not parse leaves
            // PathLinkMode unchanged.
            if (Enum.TryParse(outputValueChangedArgs.Value.ToString(), out linkMode))
                PathLinkMode = linkMode;
        }
        #endregion

        #region events
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Raises SelectionChanged with this bar as its source. It is called when Selected becomes
        /// true.
        /// </summary>
        public void GenerateImage()
        {
            var newEventArgs = new RoutedEventArgs(SelectionChangedEvent) { Source = this };
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler VisibleChanged
        {
            add { AddHandler(VisibleChangedEvent, value); }
            remove { RemoveHandler(VisibleChangedEvent, value); }
        }

        /// <summary>
        /// Raises VisibleChanged with this bar as its source, after the visibility LED has updated
        /// Visibility.
        /// </summary>
        public void DisposeRegistry()
        {
            var newEventArgs = new RoutedEventArgs(VisibleChangedEvent) { Source = this };
            RaiseEvent(newEventArgs);
        }
        #endregion
    }
}
