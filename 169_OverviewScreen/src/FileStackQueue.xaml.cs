/*
 * Defines AddinConverter, a front panel window that shows itself when a true "FPLoaded" value
 * arrives. When the window loads, it publishes its native window handle through "OverviewHandle".
 * When the initial assignments are made, it copies a toolbar command for the overview bay, only
 * once. Touch handlers scroll overviewScrollViewer vertically by dragging, but only after the
 * finger has moved more than 20 pixels.
 */
namespace OverviewScreen
{
    #region

    using System.Windows;

    #endregion

    using System;
    using System.Windows.Input;

    using AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.GUICommon;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using System.Windows.Interop;
    using GraphicsAssigner;

    /// <summary>
    /// Overview Screen Child Control Window
    /// </summary>
    /// <remarks>
    /// The FPLoaded value triggers the screen to open.
    /// </remarks>
    public partial class AddinConverter : FrontPanelWindow
    {
        private MenuQueue<IntPtr> overviewHandle;

        private MenuQueue<bool> frontPanelLoaded;

        /// <summary>
        /// Null until the first touch down, and TouchMove does nothing while it is null.
        /// </summary>
        private TouchPoint touchStartPoint;

        private double scrollStartOffset;

        private bool isScrolling;

        public AddinConverter()
        {
            this.InitializeComponent();

            this.overviewHandle = new MenuQueue<IntPtr>("OverviewHandle", AssignerFunctionLocation.AssignerFunctionScreen);

            this.frontPanelLoaded = new MenuQueue<bool>("FPLoaded", AssignerFunctionLocation.AssignerFunctionScreen);
            this.frontPanelLoaded.userDataAvailable += this.OnFrontPanelLoaded;

            AssistantEventArgs.OnMakeInitialAssignments += this.CreateOverviewToolbar;
        }

        private void OnFrontPanelLoaded(string header, bool value)
        {
            if (value)
            {
                // Queues ShowOverview on the window's dispatcher, so Show runs on its thread
                // whichever thread raised the callback; false values are ignored.
                this.Dispatcher.BeginInvoke(new Action(this.ShowOverview));
            }
        }

        /// <summary>
        /// When the initial assignments are made, create a mandatory 
        /// toolbar in case this OverviewScreen is opened first
        /// </summary>
        private void CreateOverviewToolbar()
        {
            // Unsubscribes so the toolbar command is copied only once.
            AssistantEventArgs.OnMakeInitialAssignments -= this.CreateOverviewToolbar;
            var controlGroupId = new ControlGroupId(
                "OverviewBay", AssignerRegularity.ForcedUpdateConnectionOnly, 2, 0);
            var functionGroupId = new FunctionGroupId(
                "OverviewBayFunctions", AssignerRegularity.AutoUpdateValue, 0, 0);
            Singleton<ToolbarStack>.Instance.CopyCommand(controlGroupId, functionGroupId);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // The HWND exists only after loading, so reading the handle earlier would yield zero.
            this.overviewHandle.FindDockingPane = helper.Handle;
        }

        #region Touch Scrolling Handlers

        private void m_OverviewGrid_TouchMove(object sender, TouchEventArgs e)
        {
            if (this.touchStartPoint != null)
            {
                // A positive value means the finger moved up, which scrolls further down the
                // content.
                var deltaY = this.touchStartPoint.Position.Y - e.GetTouchPoint(this).Position.Y;

                if (!this.isScrolling)
                {
                    // At the threshold the start point is reset, so the content does not jump by
                    // the threshold distance. For example, touching at y=300 and moving to 275
                    // starts scrolling with a new start of 275; moving on to 265 then scrolls to
                    // the original offset plus 10.
                    if (Math.Abs(deltaY) > 20)
                    {
                        this.isScrolling = true;
                        this.touchStartPoint = e.GetTouchPoint(this);
                    }
                }
                else
                {
                    // The target offset is the offset at touch down plus the distance moved since
                    // scrolling began.
                    deltaY += this.scrollStartOffset;
                    this.overviewScrollViewer.ScrollToVerticalOffset(deltaY);
                }
            }
        }

        private void m_OverviewGrid_TouchDown(object sender, TouchEventArgs e)
        {
            // Every new touch records a fresh baseline and clears the scrolling state from the
            // previous drag.
            this.scrollStartOffset = this.overviewScrollViewer.ContentVerticalOffset;
            this.touchStartPoint = e.GetTouchPoint(this);
            this.isScrolling = false;
        }

        #endregion

        private void ShowOverview()
        {
            this.Show();
        }
    }
}
