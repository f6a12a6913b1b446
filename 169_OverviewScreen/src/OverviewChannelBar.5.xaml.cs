/*
 * A WPF user control for one channel bar that starts hidden and then shows or hides itself,
 * highlights its selection, expands or collapses a grid row and tints its background, each driven
 * by LED buttons declared in its XAML. Each LED handler copies its state into a dependency
 * property or layout value. Property callbacks then repaint the control and raise the bubbling
 * SelectionChanged and VisibleChanged events for parent elements. While loaded, the control
 * listens to the main window's rootLock value, which feeds PathLinkMode and also decides what a
 * touch, focus or left click does.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.BrariTor.Views;
using PRIRORA.WpfCustomControls;
using Rectangle = System.Windows.Shapes.Rectangle;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using System.Diagnostics;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    public partial class ProcessInvokerActivityService : UserControl
    {
        private GridLength m_expandedHeight;
        private GridLength m_collapsedHeight;

        #region Constructor
        public ProcessInvokerActivityService()
        {
            // InitializeComponent must run before the heights below are read, because the named
            // grids only exist after it.
            this.InitializeComponent();

            // starting state
            this.Visibility = Visibility.Hidden;
            // Both heights are pixel values captured once, so later changes to these grids'
            // heights never reach them. With header 20, meter 100 and routing bar 30, the expanded
            // height is 100 and the collapsed height is 150.
            m_expandedHeight = new GridLength(m_gridSignalMeter.Height);
            m_collapsedHeight = new GridLength(m_headerGrid.Height + m_gridSignalMeter.Height + m_routingBarGrid.Height);
        }
        #endregion // Constructor

        #region Dependency Properties

        /// <summary>
        /// Has no change callback; its value comes from the main window through
        /// LinkMode_OnOutputValueChanged.
        /// </summary>
        public static readonly DependencyProperty PathLinkModeProperty = DependencyProperty.Register("PathLinkMode", typeof(PathLinkMode), typeof(ProcessInvokerActivityService), new PropertyMetadata(default(PathLinkMode)));

        /// <summary>
        /// Gets or sets the path link mode.
        /// </summary>
        /// <value>
        /// The path link mode.
        /// </value>
        public PathLinkMode PathLinkMode
        {
            get
            {
                return (PathLinkMode)GetValue(PathLinkModeProperty);
            }

            set
            {
                SetValue(PathLinkModeProperty, value);
            }
        }

        /// <summary>
        /// Binds two-way by default, so setting it from the LED handler also updates a bound
        /// source.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(ProcessInvokerActivityService),
                                                                                                 new FrameworkPropertyMetadata(false,
                                                                                                                               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                               OnSelectedPropertyChanged));


        /// <summary>
        /// WPF calls this only when the value actually changes. Becoming true paints the logo cyan
        /// and raises SelectionChanged; becoming false only clears the logo and raises no event.
        /// </summary>
        private static void OnSelectedPropertyChanged(DependencyObject source,
                                                      DependencyPropertyChangedEventArgs e)
        {
            ProcessInvokerActivityService overviewChannelBar = (ProcessInvokerActivityService)source;

            if (overviewChannelBar.Selected)
            {
                overviewChannelBar.m_logoBorder.Background = Brushes.Cyan;
                overviewChannelBar.ConnectCondition();
            }
            else
            {
                overviewChannelBar.m_logoBorder.Background = Brushes.Transparent;
            }
        }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public static readonly DependencyProperty RecallProtectProperty = DependencyProperty.Register("RecallProtect", typeof(bool), typeof(ProcessInvokerActivityService),
                                                                                                 new FrameworkPropertyMetadata(false,
                                                                                                                               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                               OnRecallProtectPropertyChanged));


        /// <summary>
        /// Tints the whole control's Background rather than the logo border, so it stays separate
        /// from the selection highlight.
        /// </summary>
        private static void OnRecallProtectPropertyChanged(DependencyObject source,
                                                      DependencyPropertyChangedEventArgs e)
        {
            ProcessInvokerActivityService overviewChannelBar = (ProcessInvokerActivityService)source;

            if (overviewChannelBar.RecallProtect)
            {
                overviewChannelBar.Background = Brushes.Purple;
            }
            else
            {
                overviewChannelBar.Background = Brushes.Transparent;
            }
        }

        public bool RecallProtect
        {
            get { return (bool)GetValue(RecallProtectProperty); }
            set { SetValue(RecallProtectProperty, value); }
        }

        #endregion // Dependency Properties

        #region Event Handlers
        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the bar's layout space. VisibleChanged is raised
            // after every LED change, whether the bar was shown or hidden.
            Visibility = m_visibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
            UnregisterPartition();
        }

        private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            RemoveAspect();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            RemoveAspect();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RemoveAspect();
        }

        /// <summary>
        /// Shared by the touch, focus and left-click handlers. A main window of the expected type
        /// with a rootLock value other than "Disabled" presses the remove button. Otherwise,
        /// including when the main window is some other type, the selected button is switched on,
        /// and its LED handler sets Selected.
        /// </summary>
        internal void RemoveAspect()
        {
            var main = Application.Current.MainWindow as DirectoryLayoutActivityService;
            if (main != null && !main.rootLock.OutputValue.Equals("Disabled"))
            {
                m_removeButton.Press();
            }
            else
            {
                m_selectedBarButton.On();
            }
        }

        private void m_selectedBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // This is the only place shown that sets Selected, so selection always follows this
            // button.
            Selected = m_selectedBarButton.BoolLedState;
        }

        private void m_expandedButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Picks between the two heights captured in the constructor.
            RdActivityHeight.Height = m_expandedButton.BoolLedState ? m_expandedHeight : m_collapsedHeight;
        }

        private void m_dspDeallocatedLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Reads m_linkModePreviousLed whatever the sender is. Collapsed removes the routing
            // grid from layout entirely.
            m_channelRoutingGrid.Visibility = m_linkModePreviousLed.LedState ? Visibility.Visible : Visibility.Collapsed;
        }

        private void m_channelSignalMeter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Goes through the button, so its LED handler performs the resize as it would for a
            // real press.
            m_expandedButton.Press();
        }

        /// <summary>
        /// Starts at construction time. The device stays null until the first touch up, so the
        /// first tap can never count as a double tap.
        /// </summary>
        private long m_previousTouchUpTimestamp = Stopwatch.GetTimestamp();
        private TouchDevice m_previousTouchDevice;

        private void m_channelSignalMeter_TouchUp(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice == m_previousTouchDevice)
            {
                // A double tap needs the same touch device and a gap under the system double-click
                // time. That time is in milliseconds, so multiplying by Frequency before dividing
                // by 1000 gives ticks without losing precision. With Frequency 10,000,000 and 500
                // ms, the limit is 5,000,000 ticks.
                if (Stopwatch.GetTimestamp() - m_previousTouchUpTimestamp < (Stopwatch.Frequency * Win32API.GetDoubleClickTime()) / 1000)
                {
                    m_expandedButton.Press();
                }
            }
            // Both values are stored after every touch up, including one that just pressed the
            // button, so the next quick tap is measured from this one.
            m_previousTouchDevice = e.TouchDevice;
            m_previousTouchUpTimestamp = Stopwatch.GetTimestamp();
        }

        private void m_recallProtectBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            RecallProtect = m_recallProtectBarButton.BoolLedState;
        }
        #endregion // Event Handlers

        #region RoutedEvents

        /// <summary>
        /// Bubbles, so an ancestor can handle the selection of any bar beneath it.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                                                                                                    typeof(ProcessInvokerActivityService));

        // Provide CLR accessors for the event
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        // This method raises the SelectionChanged event
        public void ConnectCondition()
        {
            // Source is set to this bar, so a handler on an ancestor can tell which bar was
            // selected.
            var newEventArgs = new RoutedEventArgs(SelectionChangedEvent) { Source = this };
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent VisibleChangedEvent = EventManager.RegisterRoutedEvent("VisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProcessInvokerActivityService));

        // Provide CLR accessors for the event
        public event RoutedEventHandler VisibleChanged
        {
            add { AddHandler(VisibleChangedEvent, value); }
            remove { RemoveHandler(VisibleChangedEvent, value); }
        }

        // This method raises the VisibleChanged event
        public void UnregisterPartition()
        {
            // Raised only from the visibility LED handler; handlers read the bar's Visibility to
            // learn the new state.
            var newEventArgs = new RoutedEventArgs(VisibleChangedEvent) { Source = this };
            RaiseEvent(newEventArgs);
        }

        private void OverviewChannelBar_OnLoaded(object sender, RoutedEventArgs e)
        {
            var main = Application.Current.MainWindow as DirectoryLayoutActivityService;
            if (main != null)
            {
                // Loaded and Unloaded pair the subscription, so the main window does not keep
                // calling an unloaded bar. If the main window is another type, PathLinkMode is
                // never updated.
                main.rootLock.OutputValueChanged += LinkMode_OnOutputValueChanged;
            }
        }

        private void OverviewChannelBar_OnUnloaded(object sender, RoutedEventArgs e)
        {
            var main = Application.Current.MainWindow as DirectoryLayoutActivityService;
            if (main != null)
            {
                main.rootLock.OutputValueChanged -= LinkMode_OnOutputValueChanged;
            }
        }

        private void LinkMode_OnOutputValueChanged(object sender, OutputValueChangedArgs outputValueChangedArgs)
        {
            PathLinkMode linkMode;
            // Enum.TryParse accepts member names, case-sensitively, and also numeric strings. A
            // value that does not parse leaves PathLinkMode unchanged.
            if (Enum.TryParse(outputValueChangedArgs.Value.ToString(), out linkMode))
            {
                PathLinkMode = linkMode;
            }
        }
        #endregion // RoutedEvents
    }
}
