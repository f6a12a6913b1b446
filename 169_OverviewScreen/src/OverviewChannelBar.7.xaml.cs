/*
 * A WPF channel-bar control that starts hidden and tracks selection, visibility and expansion
 * through LED-style child controls. Touch, focus and left clicks go through QuoteDisk, which
 * either presses the edit button or turns the selection LED on, depending on the main window's
 * user-data token. The selection LED's state feeds the Selected dependency property, whose
 * callback highlights the border and raises the bubbling SelectionChanged event. The visibility
 * LED shows or hides the bar and raises VisibleChanged through DisposeTemplate. A double click on
 * the signal meter, or two quick taps from one touch device, presses the expand LED, which
 * switches the row between two heights computed at construction.
 */
using PRIRORA.BrariTor.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Diagnostics;
using PRIRORA.Severity.DTLibrary;
using PRIRORA.WpfCustomControls;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    public partial class ConfigOptionsRegistryTree : UserControl
    {
        private GridLength m_expandedRowHeight;
        private GridLength m_collapsedRowHeight;

        public ConfigOptionsRegistryTree()
        {
            InitializeComponent();

            // Hidden rather than Collapsed, so the bar keeps its layout space until the visibility
            // LED turns on.
            this.Visibility = Visibility.Hidden;

            // Read after InitializeComponent so the XAML heights are in place; for grid heights
            // 20, 100 and 30 the collapsed row is 20 and the expanded row is 150.
            m_collapsedRowHeight = new GridLength(this.channelNameGrid.Height);
            m_expandedRowHeight = new GridLength(this.channelMeterGrid.Height + this.channelNameGrid.Height + this.bottomChannelButtonGrid.Height);
        }

        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(ConfigOptionsRegistryTree), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedPropertyChanged)));

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfigOptionsRegistryTree));
        public static readonly RoutedEvent VisibleChangedEvent = EventManager.RegisterRoutedEvent("VisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfigOptionsRegistryTree));

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting Selected to its current
        /// value raises nothing; SelectionChanged is raised only on the change to true.
        /// </summary>
        private static void OnSelectedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ConfigOptionsRegistryTree channelBar = (ConfigOptionsRegistryTree)source;
            if (channelBar.Selected == true)
            {
                channelBar.borderSelectChannel.Background = Brushes.Cyan;
                channelBar.SelectMenu();
            }
            else
            {
                channelBar.borderSelectChannel.Background = Brushes.Transparent;
            }
        }


        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        private void m_VisibilityLed_LedStateChanged(object p_sender, RoutedEventArgs p_navigateEventArgs)
        {
            // VisibleChanged is raised on every state change of this LED, whether or not
            // Visibility ended up different.
            if (this.m_beThereLED.LedState == true)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Hidden;
            }

            DisposeTemplate();
        }

        private void UserControl_PreviewTouchDown(object p_sender, TouchEventArgs p_touchEvent)
        {
            QuoteDisk();
        }

        private void UserControl_GotFocus(object p_sender, RoutedEventArgs p_routedEventArgs)
        {
            QuoteDisk();
        }

        private void UserControl_MouseLeftButtonDown(object p_sender, MouseButtonEventArgs p_mouseEventArgs)
        {
            QuoteDisk();
        }

        internal void QuoteDisk()
        {
            // Get the Main Window and set this menu as the current selection
            DialogRegistryTree mainWindow = System.Windows.Application.Current.MainWindow as DialogRegistryTree;
            if (mainWindow != null && mainWindow.userDataToken.OutputValue.Equals("Disabled") == false)
            {
                this.channelEditButton.Press();
            }
            else
            {
                this.selectedChannelLED.On();
            }
        }

        private void m_selectedBarButton_LedStateChanged(object p_sender, RoutedEventArgs p_navigateEventArgs)
        {
            // Mirrors the LED into Selected, so the border colour and SelectionChanged follow from
            // the dependency-property callback.
            this.Selected = selectedChannelLED.BoolLedState;
        }

        private void m_expandedButton_LedStateChanged(object p_sender, RoutedEventArgs p_navigateEventArgs)
        {
            if (this.expandedChannelLED.BoolLedState == true)
            {
                this.channelExpandedRow.Height = m_collapsedRowHeight;
            }
            else
            {
                this.channelExpandedRow.Height = m_expandedRowHeight;
            }
        }

        private void m_dspDeallocatedLed_LedStateChanged(object p_sender, RoutedEventArgs p_navigateEventArgs)
        {
            if (this.dspDeallocatedLED.LedState == true)
            {
                this.channelNumberGrid.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed removes the number grid from layout, unlike the Hidden used for the
                // whole bar.
                this.channelNumberGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void m_channelSignalMeter_MouseDoubleClick(object p_sender, MouseButtonEventArgs p_mouseEventArgs)
        {
            this.expandedChannelLED.Press();
        }

        private void m_channelSignalMeter_TouchUp(object p_sender, TouchEventArgs e)
        {
            // The window is converted from milliseconds to Stopwatch ticks: at 10,000,000 ticks
            // per second and a 500 ms double-click time, taps less than 5,000,000 ticks apart
            // count as a double tap.
            if ((m_lastTouchDevice == e.TouchDevice) && ((Stopwatch.GetTimestamp() - m_lastTouchUpTimeStamp) < ((Stopwatch.Frequency * Win32API.GetDoubleClickTime()) / 1000)))
            {
                this.expandedChannelLED.Press();
            }
            // Recorded on every tap, so a third quick tap is measured against the second.
            m_lastTouchDevice = e.TouchDevice;
            m_lastTouchUpTimeStamp = Stopwatch.GetTimestamp();
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }
        public void SelectMenu()
        {
            RoutedEventArgs p_navigateEventArgs = new RoutedEventArgs(ConfigOptionsRegistryTree.SelectionChangedEvent);
            p_navigateEventArgs.Source = this;
            RaiseEvent(p_navigateEventArgs);
        }

        private long m_lastTouchUpTimeStamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// Starts null, so the first tap after construction never counts as a double tap.
        /// </summary>
        private TouchDevice m_lastTouchDevice;

        public event RoutedEventHandler VisibleChanged
        {
            add { AddHandler(VisibleChangedEvent, value); }
            remove { RemoveHandler(VisibleChangedEvent, value); }
        }

        public void DisposeTemplate()
        {
            RoutedEventArgs p_navigateEventArgs = new RoutedEventArgs(ConfigOptionsRegistryTree.VisibleChangedEvent);
            p_navigateEventArgs.Source = this;
            RaiseEvent(p_navigateEventArgs);
        }
    }
}
