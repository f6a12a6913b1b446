/*
 * A header with a child container that either matches the header's height (expanded) or shrinks to
 * a third of it (collapsed). Two taps or two left clicks within the system double-click time count
 * as a header double-click. With ManualToggle set, that double-click flips the state directly;
 * otherwise it presses m_ButtonExpand. One LED sets the container's visibility, and another drives
 * expansion when ManualToggle is false.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.BrariTor.Views;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
    /// <remarks>
    /// Interaction logic for the MeterDisplay.xaml
    /// </remarks>
    public partial class NodeScopeConditionInfo : UserControl
    {
        private bool expanded = false;

        /// <summary>
        /// Set by a first tap or click and cleared by a timely second one. Touch and mouse handlers
        /// share this flag but keep separate timestamps.
        /// </summary>
        private bool m_TouchExpand = false;

        /// <summary>
        /// Stopwatch ticks of the last tap, compared against the double-click window.
        /// </summary>
        private long m_LastTouchTime = 0L;

        private long m_LastClickTime = 0L;

        public NodeScopeConditionInfo()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ManualToggleProperty =
            DependencyProperty.Register("ManualToggle", typeof(bool), typeof(NodeScopeConditionInfo), new UIPropertyMetadata(false));

        public bool Expanded
        {
            get { return expanded; }
        }

        public bool ManualToggle
        {
            get { return (bool)this.GetValue(ManualToggleProperty); }
            set { this.SetValue(ManualToggleProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The header's ActualHeight can change with size, so the container height is
            // recomputed here.
            UpdateExpandedState();
        }

        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            BringToFront();

            // The double-click time is treated as milliseconds and converted to ticks; at 500 ms
            // and 10,000,000 ticks per second the window is 5,000,000 ticks.
            if (m_TouchExpand && (Stopwatch.GetTimestamp() - m_LastTouchTime) < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                m_TouchExpand = false;
                HeaderDoubleClicked();
            }
            else
            {
                m_TouchExpand = true;
            }

            m_LastTouchTime = Stopwatch.GetTimestamp();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BringToFront();

            if (m_TouchExpand && (Stopwatch.GetTimestamp() - m_LastClickTime) < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                m_TouchExpand = false;
                HeaderDoubleClicked();
            }
            else
            {
                m_TouchExpand = true;
            }

            m_LastClickTime = Stopwatch.GetTimestamp();
        }

        public void HeaderDoubleClicked()
        {
            if (ManualToggle)
            {
                SetExpanded(!expanded);
            }
            else
            {
                m_ButtonExpand.Press();
            }
        }

        public void SetExpanded(bool expanded)
        {
            // Skipping unchanged values avoids recomputing the height needlessly.
            if (this.expanded == expanded) return;

            this.expanded = expanded;

            UpdateExpandedState();
        }

        private void UpdateExpandedState()
        {
            if (expanded)
            {
                m_ChildContainer.Height = m_Header.ActualHeight;
            }
            else
            {
                // A 60-unit header gives a 20-unit collapsed container.
                m_ChildContainer.Height = m_Header.ActualHeight / 3;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateExpandedState();
        }

        void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the container's layout space, unlike Collapsed.
            m_ChildContainer.Visibility = m_VisibilityLed.LedState ?
                Visibility.Visible : Visibility.Hidden;
        }

        void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // While ManualToggle is set, this LED is ignored and only double-clicks change the
            // state.
            if (!ManualToggle)
                SetExpanded(m_AutoExpandLed.LedState);
        }

        void BringToFront()
        {
            m_ButtonFront.On();
        }        
    }
}
