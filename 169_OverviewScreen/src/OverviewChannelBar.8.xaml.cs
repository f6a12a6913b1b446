/*
 * A WPF user control for one channel strip, where LED-style buttons set its selection highlight,
 * its row expansion, the visibility of its DSP panel and its own visibility. Any touch, mouse
 * press or focus turns the select button on; that button's LED change writes Selected, and the
 * property callback then colors the bar and raises SelectionChanged. A double click, or two quick
 * taps from one touch device on the signal meter, presses the expand button. That switches the
 * first row between the two heights computed in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.BrariTor.Views;
using System.Diagnostics;
using PRIRORA.WpfCustomControls;


namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    public partial class ReferenceTree : UserControl
    {
        #region Constructors
        public ReferenceTree()
        {
            InitializeComponent();

            // The control stays hidden until the visibility LED reports on.
            Visibility = Visibility.Hidden;

            // These heights are read after InitializeComponent so that the panel heights set in
            // XAML are available. For example, panel heights of 30, 100 and 20 give a collapsed
            // row of 30 and an expanded row of 150.
            m_nonExpandedRowHeight = new GridLength(m_firstBtnPanel.Height);
            m_expandedRowHeight = new GridLength(m_containerPanel.Height + 
                m_firstBtnPanel.Height + m_mainNameHolder.Height);
        }
        #endregion
        
        #region Fields
        private GridLength m_expandedRowHeight;
        private GridLength m_nonExpandedRowHeight;
        private TouchDevice m_prevTouch;
        /// <summary>
        /// This works with m_prevTouch to detect a double tap on the signal meter, holding the
        /// Stopwatch tick count of the last touch-up.
        /// </summary>
        private long m_prevMeterTouch = Stopwatch.GetTimestamp();
        #endregion

        #region Properties & events
        /// <summary>
        /// Selected binds two-way by default, so changes made through the select button are written
        /// back to any bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(ReferenceTree), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnSelectedPropertyChanged)));

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReferenceTree));
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Raises the bubbling SelectionChanged event with this control as its source; it is called
        /// only when Selected becomes true.
        /// </summary>
        public void ExtractToolbar()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ReferenceTree.SelectionChangedEvent);
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent VisibleChangedEvent = EventManager.RegisterRoutedEvent(
            "VisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReferenceTree));
        public event RoutedEventHandler VisibleChanged
        {
            add { AddHandler(VisibleChangedEvent, value); }
            remove { RemoveHandler(VisibleChangedEvent, value); }
        }
        
        /// <summary>
        /// Raises the bubbling VisibleChanged event after the visibility LED has changed
        /// Visibility.
        /// </summary>
        public void OrderTreeNode()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ReferenceTree.VisibleChangedEvent);
            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }


        private static void OnSelectedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ReferenceTree x = (ReferenceTree)source;

            if (x.Selected)
            {
                x.m_selectedBar.Background = Brushes.Cyan;
                x.ExtractToolbar();
            }

            else
            {
                // Deselecting only clears the highlight and raises no event.
                x.m_selectedBar.Background = Brushes.Transparent;
            }
        }
        #endregion

        #region Private methods

#pragma warning disable 168 // (don't show compiler warning for unused exceptions)

        private void m_VisibilityLed_LedStateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            Visibility = m_VisibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
            OrderTreeNode();
        }

        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            DisconnectBookmark();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            DisconnectBookmark();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DisconnectBookmark();
        }


        /// <summary>
        /// This only switches the select button on and does not turn it off, so deselection has to
        /// come through Selected or the button itself.
        /// </summary>
        internal void DisconnectBookmark()
        {
            m_selectedBarButton.On();
        }

        private void m_selectedBarButton_LedStateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            Selected = m_selectedBarButton.BoolLedState;
        }

        private void m_expandedButton_LedStateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The mapping is inverted: a lit expand LED collapses the row to the button-panel
            // height, and an unlit one gives the full height.
            m_firstRow.Height = m_expandedButton.BoolLedState ? m_nonExpandedRowHeight : m_expandedRowHeight;
        }

        private void m_dspDeallocatedLed_LedStateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Collapsed is used rather than Hidden, so the DSP panel gives up its layout space.
            m_dspPanel.Visibility = m_dspDeallocatedLed.LedState ? Visibility.Visible : Visibility.Collapsed;
        }

        private void m_channelSignalMeter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            m_expandedButton.Press();
        }

        private void m_channelSignalMeter_TouchUp(object sender, TouchEventArgs e)
        {
            // The system double-click time in milliseconds is converted to Stopwatch ticks,
            // multiplying before dividing. With a frequency of 10,000,000 and 500 ms, the limit is
            // 5,000,000 ticks.
            if (e.TouchDevice == m_prevTouch && 
                (Stopwatch.GetTimestamp() - m_prevMeterTouch) < Stopwatch.Frequency * (long)Win32API.GetDoubleClickTime() / 1000L)
            {
                m_expandedButton.Press();
            }
            // The device and time are updated after every touch-up, so in three quick taps the
            // second and third taps each press the expand button.
            m_prevTouch = e.TouchDevice;
            m_prevMeterTouch = Stopwatch.GetTimestamp();
        }
        #endregion

#pragma warning restore 168 // restore warning
    }
}
