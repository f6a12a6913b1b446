/*
 * Shows a strip with an overlay border whose height is either the strip's full height or a third
 * of it, depending on an expanded flag. Each mouse or touch release on the strip sends a press
 * through SendStripPress and feeds a shared click detector. Two releases within the system
 * double-click time call StripDoubleClick. In manual toggle mode that flips the flag directly;
 * otherwise it presses the auto-expand button, and the flag follows the auto-expand LED. The
 * height is recomputed on load, on render size changes and whenever the flag changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.DragAndDrop;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik;

namespace MetersDisplay
{
    /// <summary>
    /// Provide a layout with an animated meter display overlay with logic 
    /// for expansion and contraction.
    /// </summary>
    public partial class DeploymentListServerLayout : UserControl
    {
        private bool m_Expanded;
        private long m_nStripLastTouchTime;
        private long m_nLastMouseDownTime;
        /// <summary>
        /// True after a first release that is still waiting for a second one; the touch and mouse
        /// handlers share it, but each keeps its own timestamp.
        /// </summary>
        private bool m_Clicking;
        private AutoEventAssignerControl m_TouchedMeterCtrl;

        public DeploymentListServerLayout()
        {
            InitializeComponent();
        }

        #region properties
        // Called whenever the the display size changes to keep the meter height
        // in step with the strip height.
        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            UpdateDisplaySize();
        }

        #endregion

        #region implementation
        public static readonly DependencyProperty ManualToggleProperty =
            DependencyProperty.Register("ManualToggle", typeof(bool),
              typeof(DeploymentListServerLayout), new UIPropertyMetadata(false));

        public int TouchedPathIndex
        {
            get;
            set;
        }

        public bool Expanded
        {
            get { return m_Expanded; }
        }

        public bool ManualToggle
        {
            get { return (bool)GetValue(ManualToggleProperty); }
            set { SetValue(ManualToggleProperty, value); }
        }

        // Count the number of clicks on the strip because Mouse.ClickCount always returns 1.
        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            SendStripPress();

            // The window is converted from milliseconds to Stopwatch ticks, multiplying before
            // dividing so precision is kept; with a frequency of 10,000,000 and a 500 ms
            // double-click time, the limit is 5,000,000 ticks.
            if (m_Clicking &&
                (Stopwatch.GetTimestamp() - m_nStripLastTouchTime) <
                (Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000))
            {
                // Clearing the flag makes a third quick tap start a new pair rather than count as
                // another double click.
                m_Clicking = false;
                StripDoubleClick();
            }
            else
            {
                m_Clicking = true;
            }

            // Stored on every release, so the interval is always measured between consecutive
            // releases.
            m_nStripLastTouchTime = Stopwatch.GetTimestamp();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendStripPress();

            if (m_Clicking &&
                (Stopwatch.GetTimestamp() - m_nLastMouseDownTime) <
                (Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000))
            {
                m_Clicking = false;
                StripDoubleClick();
            }
            else
            {
                m_Clicking = true;
            }

            // Set on button up, not down, despite its name.
            m_nLastMouseDownTime = Stopwatch.GetTimestamp();
        }

        public void StripDoubleClick()
        {
            if (ManualToggle)
            {
                SetExpanded(!m_Expanded);
            }
            else
            {
                m_AutoExpandButton.Press();
            }
        }

        public void SetExpanded(bool expanded)
        {
            // An unchanged value skips the resize.
            if (m_Expanded != expanded)
            {
                m_Expanded = expanded;
                UpdateDisplaySize();
            }
        }

        private void UpdateDisplaySize()
        {
            if (m_Expanded)
            {
                _AnimatedSizingBorder.Height = m_StripHighlightGrid.ActualHeight;
            }
            else
            {
                // For example, a 300-high strip gives a collapsed border 100 high.
                _AnimatedSizingBorder.Height = m_StripHighlightGrid.ActualHeight / 3;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDisplaySize();

            // If this is not a design-time copy of the control, and there is a valid
            // meter to attach to, connect it.
            if (!DesignerProperties.GetIsInDesignMode(this) && 
                1 <= TouchedPathIndex && TouchedPathIndex <= 12)
            {
                // Created only outside the designer and for indices 1 to 12; otherwise it stays
                // null, which SendStripPress checks before sending.
                m_TouchedMeterCtrl = new AutoEventAssignerControl(
                    "TouchedMeterCtrl", AssignerRegularity.ClientControlSync, 0, 0);
                Assigner.TheAssigner.AssignByName(m_TouchedMeterCtrl,
                  "StripHighlight", AssignerRegularity.Main, TouchedPathIndex,
                  1, AssignerFunctionLocation.Send);

            }
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the border's layout space.
            _AnimatedSizingBorder.Visibility = this.m_VisibilityLed.LedState
                ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // In manual mode the LED is ignored and only double clicks change the state.
            if (!ManualToggle)
            {
                SetExpanded(m_AutoExpandLed.LedState);
            }
        }

        private void SendStripPress()
        {
            m_ButtonStateActive.On();
            if (m_TouchedMeterCtrl != null)
            {
                m_TouchedMeterCtrl.Send(SwitchValueEventArgs.Press);
            }
        }
        #endregion
    }
}
