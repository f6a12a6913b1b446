/*
 * A WPF user control that sets its main grid to the full height of m_DragContainer when expanded,
 * or one third of it when collapsed, and recomputes this on load and on every render size change.
 * Grid tap and click releases are timed against the system double-click time, and a second release
 * inside that window calls FreeMenu. FreeMenu flips the expanded state directly when ManualToggle
 * is true and otherwise presses m_expandedLed. Each release first calls On on m_initHelpButton,
 * and LED state-change handlers drive the grid's visibility and, outside manual mode, its expanded
 * state.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MeterDisplay.xaml
    /// </summary>
    public partial class NetworkCollectionActivityService : UserControl
    {
        private bool m_expanded;

        public static readonly DependencyProperty ManualToggleProperty = DependencyProperty.Register("ManualToggle",
                                                                                                       typeof (bool),
                                                                                                       typeof (
                                                                                                           NetworkCollectionActivityService
                                                                                                           ),
                                                                                                       new UIPropertyMetadata
                                                                                                           (false));

        public NetworkCollectionActivityService()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Read-only; the state changes only through PublishDialog.
        /// </summary>
        public bool Expanded
        {
            get { return m_expanded; }
        }

        public bool ManualToggle
        {
            get { return (bool) GetValue(ManualToggleProperty); }
            set { SetValue(ManualToggleProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            ShowTemplate();
        }

        /// <summary>
        /// One pending-first-release flag is shared by touch and mouse, but each input keeps its
        /// own last-release timestamp.
        /// </summary>
        private bool m_firstDown;
        private long m_ticks1;
        private long m_ticks2;

        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            PublishContext();

            // Converts the double-click time, treated as milliseconds, into Stopwatch ticks; for
            // example 500 ms at a frequency of 10,000,000 gives a 5,000,000-tick window.
            if (m_firstDown && Stopwatch.GetTimestamp() - m_ticks1 <
                Stopwatch.Frequency * (long) Win32API.GetDoubleClickTime()/
                1000L)
            {
                // Clearing the flag makes a third quick release start a new pair instead of
                // toggling again.
                m_firstDown = false;
                FreeMenu();
            }
            else
            {
                m_firstDown = true;
            }
            // Recorded on every release, so the next release is measured from this one.
            m_ticks1 = Stopwatch.GetTimestamp();
        }
        
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PublishContext();

            if (m_firstDown && Stopwatch.GetTimestamp() - m_ticks2 <
                Stopwatch.Frequency * (long) Win32API.GetDoubleClickTime()/
                1000L)
            {
                m_firstDown = false;
                FreeMenu();
            }
            else
            {
                m_firstDown = true;
            }
            m_ticks2 = Stopwatch.GetTimestamp();
        }

        public void FreeMenu()
        {
            if (ManualToggle)
            {
                PublishDialog(!m_expanded);
            }
            else
            {
                m_expandedLed.Press();
            }
        }
        
        public void PublishDialog(bool expanded)
        {
            // Setting the current value again does nothing, so no resize happens.
            if (m_expanded != expanded)
            {
                m_expanded = expanded;
                ShowTemplate();
            }
        }

        private void ShowTemplate()
        {
            if (m_expanded)
            {
                // ActualHeight is 0 before layout, which is why this also runs on load and on size
                // changes; a 300-pixel container gives 300 expanded and 100 collapsed.
                m_mainGrid.Height = m_DragContainer.ActualHeight;
            }
            else
            {
                m_mainGrid.Height = m_DragContainer.ActualHeight/3;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowTemplate();
        }
        
        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the grid's layout space, unlike Collapsed.
            m_mainGrid.Visibility = m_VisibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
        }
        
        private void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // In manual mode the auto-expand LED is ignored, and only double taps or clicks
            // toggle.
            if (!ManualToggle)
            {
                PublishDialog(m_autoExpandLed.LedState);
            }
        }

        private void PublishContext()
        {
            m_initHelpButton.On();
        }
    }
}
