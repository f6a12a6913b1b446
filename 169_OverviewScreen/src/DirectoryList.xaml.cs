/*
 * A WPF user control for one overview channel bar: LED-style buttons drive its visibility,
 * selection highlight, meter height and no-DSP overlay, and it reports changes to parent elements
 * through two bubbling routed events. Touching it, focusing it or left-clicking it turns the
 * select button on, and that button's state change sets Selected. When Selected turns true the
 * path label is highlighted and SelectionChanged is raised. The visibility LED shows or hides the
 * bar and raises VisibleChanged. A double-click or a same-device double tap on the signal meter
 * presses the expand button, which switches the meter row between two stored heights.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.BrariTor.Views;
using GraphicsAssigner;
using Project;
using PRIRORA.WpfCustomControls;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    public partial class DirectoryList
    {
        // OverviewBar Selection
        public static readonly DependencyProperty SelectedProperty =
               DependencyProperty.Register("Selected", typeof(Boolean), typeof(DirectoryList),
                       new FrameworkPropertyMetadata(false,
                           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedPropertyChanged));

        /// <summary>
        /// Runs on every change of Selected, including changes from a two-way binding. Only the
        /// change to true raises SelectionChanged; deselecting just clears the highlight.
        /// </summary>
        private static void OnSelectedPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var v = (DirectoryList)source;
            if (v.Selected)
            {
                v.PathLabel.Background = Brushes.Cyan;
                v.ExtractToolbar();
            }
            else
                v.PathLabel.Background = Brushes.Transparent;
        }

        public Boolean Selected
        {
            get { return (Boolean)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// Row heights for the meter area, fixed once in the constructor. Collapsed is the meter
        /// alone; expanded also adds the channel name bar and the fader area.
        /// </summary>
        private Double _heightCollapsed;
        private Double _heightExpanded;

        //Initialize the parameters for the grow/shrink
        public DirectoryList()
        {
            InitializeComponent();

            // The bar starts hidden and only appears once the visibility LED reports an on state.
            Visibility = Visibility.Hidden;

            // These heights are read after InitializeComponent, because the named elements only
            // exist once the XAML has been loaded.
            _heightCollapsed = SignalMeter.Height;
            _heightExpanded = SignalMeter.Height + ChannelNameBar.Height + FaderArea.Height;
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Each LED change also raises VisibleChanged, so parents can react whether the bar was
            // shown or hidden.
            Visibility = m_VisibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
            SaveDialog(); 
        }

        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            TouchDownAction();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            TouchDownAction();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TouchDownAction();
        }

        /// <summary>
        /// Touch, focus and mouse-down all end here. The control never sets Selected directly: it
        /// turns the button on, and the button's state change handler sets Selected, so the button
        /// and the property stay in step.
        /// </summary>
        internal void TouchDownAction()
        {
            m_selectedBarButton.On();
        }

        private void m_selectedBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            Selected = m_selectedBarButton.BoolLedState;
        }

        private void m_expandedButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // A set LED selects the expanded height and a clear LED the collapsed height.
            SignalMeterHeight.Height = m_expandedButton.BoolLedState
                ? new GridLength(_heightExpanded)
                : new GridLength(_heightCollapsed);
        }

        private void m_dspDeallocatedLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_noDSPGrid.Visibility = m_dspDeallocatedLed.LedState
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void m_channelSignalMeter_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_expandedButton.Press();
        }

        /// <summary>
        /// Starts at construction time, so a single tap soon after creation does not match, because
        /// no device has been stored yet.
        /// </summary>
        private Int64 _lastTouchUpTimestamp = Stopwatch.GetTimestamp();
        private TouchDevice _doubleClickDevice;

        private void m_channelSignalMeter_TouchUp(object sender, TouchEventArgs e)
        {
            // The double-click time is in milliseconds, so it is scaled into Stopwatch ticks. For
            // example, with a frequency of 10,000,000 ticks per second and a 500 ms setting, a
            // second tap from the same device within 5,000,000 ticks counts as a double press.
            if (e.TouchDevice == _doubleClickDevice // same device
                && Stopwatch.GetTimestamp() - _lastTouchUpTimestamp < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                // Double press!
                m_expandedButton.Press();
            }
            // The device and time are stored on every touch-up, even one that counted as a double
            // press, so a third quick tap also pairs with the second.
            _doubleClickDevice = e.TouchDevice;
            _lastTouchUpTimestamp = Stopwatch.GetTimestamp();
        }

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DirectoryList));

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Raised with this control as the source and bubbles up, so any ancestor can see which bar
        /// became selected.
        /// </summary>
        public void ExtractToolbar()
        {
            var optionsChangedEventArgs = new RoutedEventArgs(SelectionChangedEvent, this);
            RaiseEvent(optionsChangedEventArgs);
        }

        public static readonly RoutedEvent VisibleChangedEvent =
            EventManager.RegisterRoutedEvent("VisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(DirectoryList));

        public event RoutedEventHandler VisibleChanged
        {
            add { AddHandler(VisibleChangedEvent, value); }
            remove { RemoveHandler(VisibleChangedEvent, value); }
        }

        /// <summary>
        /// Raises VisibleChanged, which bubbles up; it is called after every change of the
        /// visibility LED.
        /// </summary>
        public void SaveDialog()
        {
            var optionsChangedEventArgs = new RoutedEventArgs(VisibleChangedEvent, this);
            RaiseEvent(optionsChangedEventArgs);
        }
    }
}
