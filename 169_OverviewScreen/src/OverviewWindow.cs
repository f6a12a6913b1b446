namespace OverviewScreen
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
    using PRIRORA.GUICommon;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.BrariTor.Views;
    using PRIRORA.UtilsLib;
    using System.Windows.Interop;

    /// <summary>
    /// The Bay's UI
    /// </summary>
    public partial class OverviewWindow : FrontPanelWindow
    {
        /// <summary>
        /// External handle for Assigners
        /// </summary>
        private AssignerVariable<IntPtr> overviewHandle;

        /// <summary>
        /// The FPLoaded Assigner Variable
        /// </summary>
        private AssignerVariable<bool> frontPanelLoaded;
        
        /// <summary>
        /// Touch point where the current drag started
        /// </summary>
        private TouchPoint touchStartPoint = null;
        
        /// <summary>
        /// Vertical scroll offset when the touch started
        /// </summary>
        private double scrollStartOffset = 0;

        /// <summary>
        /// Whether the touch has moved far enough to scroll
        /// </summary>
        private bool isScrolling = false;
        
        /// <summary>
        /// Indicates whether the path link select switch is assigned
        /// </summary>
        private bool isPathLinkAssigned;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewWindow"/> class.
        /// </summary>
        public OverviewWindow()
        {
            this.InitializeComponent();

            this.overviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.Local);
            this.frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.Local);
            // The window stays hidden until the front panel reports it has loaded.
            this.frontPanelLoaded.OnValueChanged += this.OpenPage;

            // Base functions must be set before initial assignments run, since bank groups
            // register with this manager then.
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.ControlGroup, AssignerFunctionLocation.Local);
            ClientHelperMemoryResolver.OnMakeInitialAssignments += this.MakeInitialAssignments;
        }
        
        /// <summary>
        /// Shows the window once the front panel has loaded
        /// </summary>
        /// <param name="key">The variable name</param>
        /// <param name="value">The variable new value</param>
        private void OpenPage(string key, bool value)
        {
            if (value)
            {
                // The variable may change off the UI thread, so Show is queued on the dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() => this.Show()), null);
            }
        }

        /// <summary>
        /// Client has started up so you can send your first assigners
        /// Remember to remove this callback using OnMakeInitialAssignments -= MakeInitialAssignments;
        /// </summary>
        /// <param name="sender">Who sent the request to make initial assignments</param>
        /// <param name="e">EventArgs</param>
        private void MakeInitialAssignments(object sender, EventArgs e)
        {
            // Runs once; removing the handler stops repeat assignment of the bay group.
            ClientHelperMemoryResolver.OnMakeInitialAssignments -= this.MakeInitialAssignments;
       
            // add control group to bay control group
            ControlGroupId controlGroup = new ControlGroupId("OverviewBay", AssignerRegularity.Bay, 2, 0);
            FunctionGroupId functionGroup = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.PriorityDetentGlobal, 0, 0);
            Singleton<PRIRORA.AssignerGroups.GroupManager>.Instance.Assign(controlGroup, functionGroup);
        }

        /// <summary>
        /// Handles the loaded event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle exists only once the window is loaded, so it is published here and not in
            // the constructor.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            this.overviewHandle.Value = handle;
        }

        /// <summary>
        /// Handles the TouchMove event of the m_OverviewGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        private void m_OverviewGrid_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Moves that arrive without a preceding TouchDown on the grid are ignored.
            if (this.touchStartPoint != null)
            {
                double offset = this.touchStartPoint.Position.Y - e.GetTouchPoint(this).Position.Y;

                if (!this.isScrolling)
                {
                    // A 20-unit dead zone keeps taps on a bank from scrolling the view.
                    if (Math.Abs(offset) > 20)
                    {
                        this.isScrolling = true;
                        // The drag restarts from where the threshold was passed, so the view does
                        // not jump by the first 20 units.
                        this.touchStartPoint = e.GetTouchPoint(this);
                        return;
                    }
                    return;
                }
                else
                {
                    // The finger's distance is added to the offset held at touch-down: dragging up
                    // 50 units from offset 100 scrolls to 150.
                    offset += this.scrollStartOffset;
                    this.m_OverviewScrollViewer.ScrollToVerticalOffset(offset);
                }
            }
        }
        
        /// <summary>
        /// Handles the TouchDown event of the m_OverviewGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        private void m_OverviewGrid_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Saves the scroll position and clears scrolling state so every touch begins as a
            // possible tap.
            this.scrollStartOffset = this.m_OverviewScrollViewer.ContentVerticalOffset;
            this.touchStartPoint = e.GetTouchPoint(this);
            this.isScrolling = false;
        }

        /// <summary>
        /// Event Handler for the line routing mode on value changed
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments parameter</param>
        private void LinkMode_OnOutputValueChanged(object sender, OutputValueChangedArgs e)
        {
            PathLinkMode linkMode;
            // Values that do not parse as a link mode are ignored.
            if (Enum.TryParse<PathLinkMode>(e.Value as string, out linkMode))
            {
                if (linkMode == PathLinkMode.LinkFollowingPath)
                {
                    OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                    this.isPathLinkAssigned = false;
                }
                else
                {
                    // The flag stops repeat values from assigning the path link switch more than
                    // once.
                    if (!this.isPathLinkAssigned)
                    {
                        OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.SelectSwitch, AssignerFunctionLocation.Local, null);
                        this.isPathLinkAssigned = true;
                    }
                }
            }
        }
    }
}
