/*
 * Shows one channel bar that starts hidden and turns two-way bindable Selected and RecallProtect
 * flags into background colors. LED and button handlers write those flags, and a flag change
 * recolors the bar. Selected turning true also raises a bubbling SelectionChanged event, and the
 * visibility LED raises VisibleChanged. Mouse, touch and focus input all go through UncheckGroup.
 * A double-click or double-tap on the signal meter presses the expand button, which swaps the
 * header row between two heights taken in the constructor.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.WpfCustomControls;

namespace OverviewScreen
{
    public partial class StoreTypeBuilderType
    {
        /// <summary>
        /// Sum of the three header heights, used for the header row when the expand button's LED is
        /// off.
        /// </summary>
        private GridLength m_headerHeight;
        private GridLength m_channelUnitExpandedHeaderHeight;
        /// <summary>
        /// Device and time of the last touch-up on the signal meter, kept for double-tap detection;
        /// the stored device starts null, so the first tap cannot match it.
        /// </summary>
        private TouchDevice _previousTouchDevice;
        private long _previousTouchTimeStamp = Stopwatch.GetTimestamp();

        public StoreTypeBuilderType()
        {
            InitializeComponent();

            // Set the initial visibility of the control
            Visibility = Visibility.Hidden;

            // Set the height of the channel header
            m_channelUnitExpandedHeaderHeight = new GridLength(m_channelUnitHeader.Height);

            // Store the expanded height of all header grids
            m_headerHeight = new GridLength(m_channelUnitOuterChannelHeader.Height +
                                            m_channelUnitHeader.Height +
                                            m_channelInfoHeader.Height);
        }

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register(
                "Selected",
                typeof(bool),
                typeof(StoreTypeBuilderType),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedPropertyChanged));

        /// <summary>
        /// SelectionChanged is raised only when the bar becomes selected; deselecting changes just
        /// the border color.
        /// </summary>
        private static void OnSelectedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var nodeChannelBar = (StoreTypeBuilderType)source;
            if (nodeChannelBar.Selected)
            {
                nodeChannelBar.m_selectedBorder.Background = (SolidColorBrush)Brushes.Cyan;
                nodeChannelBar.FreeTemplate();
            }
            else
                nodeChannelBar.m_selectedBorder.Background = (SolidColorBrush)Brushes.Transparent;
        }

        /// <summary>
        /// Interface utilizado para o binding da propriedade de seleção do componente OverviewChannelBar.
        /// </summary>
        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// Changing this flag repaints the whole control's background rather than the selection
        /// border.
        /// </summary>
        public static readonly DependencyProperty RecallProtectProperty =
            DependencyProperty.Register(
                "RecallProtect",
                typeof(bool),
                typeof(StoreTypeBuilderType),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRecallProtectPropertyChanged));

        private static void OnRecallProtectPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var item = (StoreTypeBuilderType)source;
            if (item.RecallProtect)
                item.Background = (SolidColorBrush)Brushes.Purple;
            else
                item.Background = (SolidColorBrush)Brushes.Transparent;
        }

        /// <summary>
        /// Interface utilizado para o binding da propriedade Recall Protect do controle OverviewChannelBar.
        /// </summary>
        public bool RecallProtect
        {
            get { return (bool)GetValue(RecallProtectProperty); }
            set { SetValue(RecallProtectProperty, value); }
        }

        #region Routed Events

        /// <summary>
        /// Bubbling lets an ancestor container handle selection from any of its bars with one
        /// handler.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StoreTypeBuilderType));
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Inicia todos os eventos de seleção do controle.
        /// </summary>
        public void FreeTemplate()
        {
            var routedEventArgs =
                new RoutedEventArgs(StoreTypeBuilderType.SelectionChangedEvent) { Source = this };
            RaiseEvent(routedEventArgs);
        }

        public static readonly RoutedEvent VisibleChangedEvent = EventManager.RegisterRoutedEvent("VisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StoreTypeBuilderType));
        public event RoutedEventHandler VisibleChanged
        {
            add { AddHandler(VisibleChangedEvent, value); }
            remove { RemoveHandler(VisibleChangedEvent, value); }
        }

        /// <summary>
        /// Inicia todos os eventos de visibilidade do controle.
        /// </summary>
        public void SplitNetwork()
        {
            var routedEventArgs =
                new RoutedEventArgs(StoreTypeBuilderType.VisibleChangedEvent) { Source = this };
            RaiseEvent(routedEventArgs);
        }

        #endregion

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden, not Collapsed, so the bar keeps its layout space while invisible;
            // VisibleChanged is raised after the new visibility is set.
            Visibility = m_visibleLed.LedState ? Visibility.Visible : Visibility.Hidden;
            SplitNetwork();
        }

        private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            UncheckGroup();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            UncheckGroup();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UncheckGroup();
        }

        internal void UncheckGroup()
        {
            // If the main window is not a MenuStackBuilderType, the cast gives null and the select
            // LED is simply switched on.
            var mainWindow = Application.Current.MainWindow as MenuStackBuilderType;

            // The bar button is pressed unless the main window's only-selected output reads
            // exactly "Disabled"; in that mode, or with no such window, the select LED is forced
            // on instead.
            if (mainWindow != null && !mainWindow.OnlySelectedLedButton.OutputValue.Equals("Disabled"))
                m_selectedBarButton.Press();
            else
                m_selectBarLed.On();
        }

        private void m_selectedBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Writing Selected from the LED state runs OnSelectedPropertyChanged, which recolors
            // the bar and may raise SelectionChanged.
            Selected = m_selectBarLed.BoolLedState;
        }

        private void m_expandedButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // LED on gives only the channel unit header height; LED off gives the full
            // three-header height.
            m_headerRow.Height = m_headerControlExpandedButton.BoolLedState ? m_channelUnitExpandedHeaderHeight : m_headerHeight;
        }

        private void m_dspDeallocatedLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Collapsed here removes the view's layout space, unlike the bar's own Hidden state.
            m_bottom2DynamicChannelView.Visibility = m_dspDeallocatedLed.LedState ? Visibility.Visible : Visibility.Collapsed;
        }

        private void m_channelSignalMeter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            m_headerControlExpandedButton.Press();
        }

        private void m_channelSignalMeter_TouchUp(object sender, TouchEventArgs e)
        {
            // The double-click time in milliseconds is turned into Stopwatch ticks: with a
            // Frequency of 10,000,000 and 500 ms, the window is 10,000,000 × 500 / 1000 =
            // 5,000,000 ticks. Both taps must come from the same touch device.
            if (e.TouchDevice == _previousTouchDevice && Stopwatch.GetTimestamp() - _previousTouchTimeStamp <
                (Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000))
            {
                m_headerControlExpandedButton.Press();
            }
            // Device and time are recorded after every tap, matched or not, so a third quick tap
            // from the same device is matched against the second and presses the button again.
            _previousTouchDevice = e.TouchDevice;
            _previousTouchTimeStamp = Stopwatch.GetTimestamp();
        }

        private void m_recallProtectBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the recall-protect LED into RecallProtect, which switches the background
            // between purple and transparent.
            RecallProtect = m_recallProtectOnLed.BoolLedState;
        }
    }
}
