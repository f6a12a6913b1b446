using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MeterDisplay.xaml
    /// </summary>
    public partial class ToolboxFactory : UserControl
    {
        private bool m_bExpanded = false;
        /// <summary>
        /// Stopwatch timestamps of the last mouse-up and last touch-up respectively.
        /// </summary>
        private long m_lastTouchUpTick = 0;
        private long m_lastTickTick = 0;
        private bool m_hasTouchedUpped = false;
        private AutoEventAssignerControl m_TouchedMeterCtrl;
        private int m_TouchedPathIndex = -1;

        public ToolboxFactory()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Both heights derive from the grid's ActualHeight, so they must be recomputed
            // whenever it resizes.
            UncheckAddin();
        }

        #region Dependency Properties

        /// <summary>
        /// Use manual toggle instead of expand by button press
        /// </summary>
        public static readonly DependencyProperty ManualToggleProperty = DependencyProperty.Register(
            "ManualToggle",
            typeof(bool),
            typeof(ToolboxFactory),
            new UIPropertyMetadata(false));

        #endregion

        /// <summary>
        /// 0-based index based on Contribution strip list for active path touched by user. -1 for no path chosen.
        /// </summary>
        public int TouchedPathIndex
        {
            get { return m_TouchedPathIndex; }
            set { m_TouchedPathIndex = value; }
        }

        /// <summary>
        /// True iff the tool box is expanded.
        /// </summary>
        public bool Expanded
        {
            get { return m_bExpanded; }
        }

        /// <summary>
        /// Gets or sets whether or not to activate the tool box manually.
        /// </summary>
        public bool ManualToggle
        {
            get { return (bool)GetValue(ManualToggleProperty); }
            set { SetValue(ManualToggleProperty, value); }
        }

        /// <summary>
        /// Handles expanding and collapsing the meter display. Fakes a double-click for touch.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            // Runs on every tap, including the one that completes a double tap, so the connection
            // and highlight are always sent before any toggle.
            IncreasePane();
            // A second tap within the system double-click time of the previous one toggles the
            // box. Clearing the flag makes a third tap start a new pair. The window in ticks is
            // Frequency * ms / 1000, e.g. 10,000,000 * 500 / 1000 = 5,000,000. Multiplying first
            // keeps sub-second precision.
            if (m_hasTouchedUpped && Stopwatch.GetTimestamp() - m_lastTickTick < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                m_hasTouchedUpped = false;
                Exit();
            }
            else
            {
                m_hasTouchedUpped = true;
            }
            // Stamped on every tap, including a toggling one, so the next tap is timed from here.
            m_lastTickTick = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Handles expanding and collapsing the meter display.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IncreasePane();

            // Shares m_hasTouchedUpped with the touch handler but times against its own timestamp.
            if (m_hasTouchedUpped && Stopwatch.GetTimestamp() - m_lastTouchUpTick < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                m_hasTouchedUpped = false;
                Exit();
            }
            else
            {
                m_hasTouchedUpped = true;
            }
            m_lastTouchUpTick = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Expands or collapses the tool box. Displays upper or lower half meters respectively.
        /// </summary>
        public void Exit()
        {
            // In manual mode the control flips its own state. Otherwise the state is left alone
            // here and changes through the auto-expand LED.
            if (ManualToggle)
            {
                ToggleConnection(!m_bExpanded);
            }
            else
            {
                m_ExpandButton.Press();
            }
        }

        /// <summary>
        /// Expands or collapses the tool box and displays either upper or lower half meters respectively
        /// </summary>
        /// <param name="bExpanded">True expands the addin, false shrinks the addin, size determined by its child grid.</param>
        public void ToggleConnection(bool bExpanded)
        {
            //Only update things when the state actually changed.
            if (m_bExpanded != bExpanded)
            {
                m_bExpanded = bExpanded;
                UncheckAddin();
            }
        }

        /// <summary>
        /// Sets the height of the containing Addin to match what the Addin should be.
        /// </summary>
        private void UncheckAddin()
        {
            if(m_bExpanded)
            {
                m_Container.Height = m_MetersGrid.ActualHeight;
            }
            else
            {
                // Collapsed shows a third of the grid, e.g. 300 high gives 100.
                m_Container.Height = m_MetersGrid.ActualHeight / 3;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight is only set after layout, so the height is applied again once loaded.
            UncheckAddin();

            //You can't send a touched meter number if you're in design mode
            bool isInDesignMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);

            //A value less than 1 isn't valid. Contribution only supports 12.
            if (!isInDesignMode && 1 <= TouchedPathIndex && TouchedPathIndex <= 12)
            {
                m_TouchedMeterCtrl = new AutoEventAssignerControl("TouchedMeterCtrl", AssignerRegularity.METER, 0, 0);

                // TouchedPathIndex must be set before Loaded. Later changes do not alter this
                // assignment.
                Assigner.TheAssigner.AssignByName(m_TouchedMeterCtrl, "StripHighlight", AssignerRegularity.PATH, m_TouchedPathIndex, 1, AssignerFunctionLocation.USER_ROUTE_VIEWER);
            }
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the layout space, so the grid's height does not shift.
            m_Container.Visibility = m_VisibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // In manual mode the LED is ignored and only taps toggle.
            if (!ManualToggle)
            {
                ToggleConnection(m_AutoExpandLed.LedState);
            }
        }

        private void IncreasePane()
        {
            m_ToolBoxConnection.On();

            if (m_TouchedMeterCtrl != null)
            {
                //Send to the highlight assigner
                m_TouchedMeterCtrl.Send(new SwitchValueEventArgs(SwitchEventType.SwitchDown)); 
            }
        }
    }
}
