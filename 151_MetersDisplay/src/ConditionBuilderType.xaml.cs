/*
 * A WPF control that shows a meter panel filling the full grid height when expanded or one third
 * of it when collapsed. Touch and left-mouse releases each beep and are paired into double clicks
 * using the system double-click time. A double click toggles expansion itself when ManualToggle is
 * set, and presses an embedded button otherwise. Two LEDs drive the meter's visibility and,
 * outside manual mode, its expanded state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using PRIRORA.WpfCustomControls;
using PRIRORA.GUIFramework.Assigner;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for ConditionBuilderType.xaml
    /// </summary>
    public partial class ConditionBuilderType : UserControl
    {
        /// <summary>
        /// Defaults to false, so unless set, double clicks press the button and the auto-expand LED
        /// decides the size.
        /// </summary>
        public static readonly DependencyProperty ManualToggleProperty = DependencyProperty.Register("ManualToggle", typeof(bool), typeof(ConditionBuilderType), new UIPropertyMetadata(false));

        /// <summary>
        /// Starts false (collapsed) and changes only through ChangeState.
        /// </summary>
        private bool m_expanded;
        public bool Expanded
        {
            get { return m_expanded; }
        }

        public bool ManualToggle
        {
            get { return (bool)GetValue(ManualToggleProperty); }
            set { SetValue(ManualToggleProperty, value); }
        }

        public ConditionBuilderType()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            SetMeter();
        }

        long m_lastHitTime;
        /// <summary>
        /// Shared by the touch and mouse handlers, though each measures the interval against its
        /// own timestamp.
        /// </summary>
        bool m_waitingForSecondHit;
        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            Beep();

            // Converts the double-click time from milliseconds to Stopwatch ticks, e.g. a
            // 10,000,000 Hz frequency and 500 ms give 5,000,000 ticks.
            if (m_waitingForSecondHit && Stopwatch.GetTimestamp() - m_lastHitTime < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                // Clearing the flag makes a third quick release start a new pair instead of firing
                // again.
                m_waitingForSecondHit = false;
                DoubleClick();
            }
            else
            {
                m_waitingForSecondHit = true;
            }
            m_lastHitTime = Stopwatch.GetTimestamp();
        }

        long m_lastMouseDownTime;
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Beep();

            if (m_waitingForSecondHit && Stopwatch.GetTimestamp() - m_lastMouseDownTime < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                m_waitingForSecondHit = false;
                DoubleClick();
            }
            else
            {
                m_waitingForSecondHit = true;
            }
            m_lastMouseDownTime = Stopwatch.GetTimestamp();
        }

        public void DoubleClick()
        {
            if (ManualToggle)
                ChangeState(!m_expanded);
            else
                m_PressButton.Press();
        }

        public void ChangeState(bool expanded)
        {
            // Skips the height update when the state is unchanged.
            if (m_expanded != expanded)
            {
                m_expanded = expanded;
                SetMeter();
            }
        }

        private void SetMeter()
        {
            // ActualHeight is 0 before layout, which is why this also runs on Loaded and on size
            // changes; a 300-unit grid gives 100 when collapsed.
            if (m_expanded)
            {
                m_MeterBorder.Height = m_MainGrid.ActualHeight;
            }
            else
            {
                m_MeterBorder.Height = m_MainGrid.ActualHeight / 3;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetMeter();
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the border's layout space.
            m_MeterBorder.Visibility = m_VisibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // In manual mode LED changes are ignored, so they cannot override the user's toggle.
            if (!ManualToggle)
            {
                ChangeState(m_AutoExpandLed.LedState);
            }
        }

        private void Beep()
        {
            m_BeepButton.On();
        }
    }
}
