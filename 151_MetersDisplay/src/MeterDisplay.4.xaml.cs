/*
 * Collapses or expands a meter border to the full height or one third of the height of the meter
 * display, toggled by a double tap or double click. Each touch-up or left-button-up first switches
 * a dummy button on, then checks its timestamp against the system double-click time. A second up
 * inside that window either flips the state directly when ManualToggle is true, or presses a
 * button otherwise. When ManualToggle is false, an auto-expand LED also sets the state, while a
 * visibility LED shows or hides the border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MeterDisplay.xaml
    /// </summary>
    public partial class SolutionContextRegistryTree : UserControl
    {
        /// <summary>
        /// Defaults to false, so the double-click button and the auto-expand LED are in charge
        /// until it is set.
        /// </summary>
        public static readonly DependencyProperty ManualToggleProperty =
    DependencyProperty.Register("ManualToggle", typeof(bool), typeof(SolutionContextRegistryTree), new UIPropertyMetadata(false));

        private bool m_Expanded;
        /// <summary>
        /// Times are Stopwatch ticks, not milliseconds.
        /// </summary>
        private long m_LastTouchUpTime;
        private long m_LastMouseLeftButtonUpTime;
        /// <summary>
        /// Shared by the touch and mouse handlers; cleared after a completed pair so a third up
        /// starts a new pair.
        /// </summary>
        private bool m_IsLastUpSingleClick;

        public SolutionContextRegistryTree()
        {
            InitializeComponent();
        }

        public bool Expanded 
        { 
            get
            {
                return m_Expanded;
            }
        }

        public bool ManualToggle
        {
            get
            {
                return (bool)GetValue(ManualToggleProperty);
            }
            set
            {
                SetValue(ManualToggleProperty, value);
            }
        }

        /// <summary>
        /// The border height derives from ActualHeight, so it must be recomputed whenever the size
        /// changes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CheckMenuItem();
        }

        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            DoTouchUpMethod();
            // Multiplying before dividing keeps precision: with Frequency 10,000,000 and a 500 ms
            // double-click time, the window is 5,000,000 ticks.
            if (m_IsLastUpSingleClick &&
                System.Diagnostics.Stopwatch.GetTimestamp() - m_LastTouchUpTime <
                    System.Diagnostics.Stopwatch.Frequency * PRIRORA.WpfCustomControls.Win32API.GetDoubleClickTime() / 1000)
            {
                m_IsLastUpSingleClick = false;
                RebuildImage();
            }
            else
            {
                m_IsLastUpSingleClick = true;
            }
            m_LastTouchUpTime = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DoTouchUpMethod();
            if (m_IsLastUpSingleClick &&
                System.Diagnostics.Stopwatch.GetTimestamp() - m_LastMouseLeftButtonUpTime <
                    System.Diagnostics.Stopwatch.Frequency * PRIRORA.WpfCustomControls.Win32API.GetDoubleClickTime() / 1000)
            {
                m_IsLastUpSingleClick = false;
                RebuildImage();
            }
            else
            {
                m_IsLastUpSingleClick = true;
            }
            m_LastMouseLeftButtonUpTime = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        public void RebuildImage()
        {
            if (ManualToggle)
            {
                ResolveDockingPane(!m_Expanded);
            }
            else
            {
                m_MakeDisplayBigButton.Press();
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so repeated LED events cause no relayout.
        /// </summary>
        public void ResolveDockingPane(bool expanded)
        {
            if (m_Expanded != expanded)
            {
                m_Expanded = expanded;
                CheckMenuItem();
            }
        }
        /// <summary>
        /// Collapsed shows a third: a 300-pixel display gives a 100-pixel border.
        /// </summary>
        private void CheckMenuItem()
        {
            if (m_Expanded)
            {
                m_MeterBorder.Height = m_MeterDisplay.ActualHeight;
            }
            else
            {
                m_MeterBorder.Height = m_MeterDisplay.ActualHeight / 3;
            }
        }
        /// <summary>
        /// ActualHeight is only known once the control is laid out, so the height is applied here
        /// too.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CheckMenuItem();
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            m_MeterBorder.Visibility = m_VisibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // In manual mode the LED is ignored and only double clicks change the state.
            if (!ManualToggle)
            {
                ResolveDockingPane(m_AutoExpandLed.LedState);
            }
        }

        private void DoTouchUpMethod()
        {
            m_DummyButton.On();
        }
    }
}
