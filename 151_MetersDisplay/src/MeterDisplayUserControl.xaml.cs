/*
 * Meter display control whose meter border is sized to the full or one third of the scale column's
 * height, recomputed on load, on resize and when the expanded state changes. A double tap or
 * double click, timed with Stopwatch against the system double-click time, either toggles that
 * state locally when ManualToggle is set or goes to the press helper, in which case the
 * auto-expand LED drives the state. A visibility LED shows or hides the border, and every release
 * triggers the releaser.
 */
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MeterDisplay.xaml
    /// </summary>
    public partial class MeterDisplay
    {
        public static readonly DependencyProperty ManualToggleProperty = DependencyProperty.Register(nameof(ManualToggle), typeof(bool), typeof(MeterDisplay), new UIPropertyMetadata(false));
        private bool m_expanded;

        public MeterDisplay()
        {
            InitializeComponent();
        }

        public bool Expanded => m_expanded;

        public bool ManualToggle
        {
            get => (bool)GetValue(ManualToggleProperty);
            set => SetValue(ManualToggleProperty, value);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateLayout();
        }

        private long m_lastTouchUpTime;
        private bool m_firstClickPending;
        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            TriggerReleaser();
            if (m_firstClickPending)
            {
                // The double-click time is in milliseconds, so it is scaled to Stopwatch ticks:
                // with a frequency of 10,000,000 and 500 ms the limit is 5,000,000 ticks. A second
                // release within it fires OnPress and clears the pending flag, so a third tap
                // starts a new pair.
                if (Stopwatch.GetTimestamp() - m_lastTouchUpTime < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
                {
                    m_firstClickPending = false;
                    OnPress();
                }
                else
                    m_firstClickPending = true;
            }
            else
                m_firstClickPending = true;
            m_lastTouchUpTime = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Kept apart from m_lastTouchUpTime, while m_firstClickPending is shared by both handlers.
        /// </summary>
        private long m_lastMouseUpTime;
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Touch is also promoted to mouse events; skipping those with a stylus device stops
            // one tap from being counted by both handlers.
            if (e.StylusDevice != null)
                return;
            TriggerReleaser();
            if (m_firstClickPending)
            {
                if (Stopwatch.GetTimestamp() - m_lastMouseUpTime < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
                {
                    m_firstClickPending = false;
                    OnPress();
                }
                else
                    m_firstClickPending = true;
            }
            else
                m_firstClickPending = true;
            m_lastMouseUpTime = Stopwatch.GetTimestamp();
        }

        public void OnPress()
        {
            if (ManualToggle)
                SaveView(!m_expanded);
            else
                m_pressHelper.Press();
        }
        public void SaveView(bool expanded)
        {
            // Layout is redone only when the state actually changes.
            if (m_expanded != expanded)
            {
                m_expanded = expanded;
                UpdateLayout();
            }
        }

        private void UpdateLayout()
        {
            // For example, a column 300 high gives a border of 300 when expanded and 100 when not.
            if (m_expanded)
                m_meterBorder.Height = m_gridScaleCol.ActualHeight;
            else
                m_meterBorder.Height = m_gridScaleCol.ActualHeight / 3.0;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLayout();
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the border's layout space, unlike Collapsed.
            m_meterBorder.Visibility = (m_visibilityLED.LedState ? Visibility.Visible : Visibility.Hidden);
        }
        private void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            if (!ManualToggle)
                SaveView(m_autoExpandLED.LedState);
        }

        private void TriggerReleaser()
        {
            m_Releaser.On();
        }
    }
}
