/*
 * Front-panel overview window that publishes its native handle through the "OverviewHandle"
 * assigner variable and shows itself once "FPLoaded" turns true. Construction also sets the base
 * strip-control select switch and subscribes a one-shot handler that binds the overview bay bank
 * to its function group. Touch handlers give drag scrolling of MainViewer. The link-mode handler
 * adds or removes the latched "PathLink" select switch, with a flag preventing repeated
 * assignment.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.BrariTor.Views;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewWindow.xaml
    /// </summary>
    public partial class BookmarkTreeConditionInfo : FrontPanelWindow
    {
        /// <summary>
        /// Overview window handle for client usage.
        /// </summary>
        private AssignerVariable<IntPtr> windowHandle;
        /// <summary>
        /// Only a change to true matters; it triggers showing the window.
        /// </summary>
        private AssignerVariable<bool> frontPanelLoaded;
        /// <summary>
        /// Stays null until the first TouchDown, so moves before any touch-down are ignored.
        /// </summary>
        private TouchPoint touchStart = null;
        private double scrollStartOffset;
        private bool isScrolling = false;
        /// <summary>
        /// True while "PathLink" is assigned, so repeated non-None modes do not assign it again.
        /// </summary>
        private bool pathLinkAssigned = false;


        public BookmarkTreeConditionInfo()
        {
            InitializeComponent();
            windowHandle = new AssignerVariable<IntPtr>("OverviewHandle",
                AssignerFunctionLocation.ScreenAssigner_FrontPanel);
            frontPanelLoaded = new AssignerVariable<bool>("FPLoaded",
                AssignerFunctionLocation.ScreenAssigner_FrontPanel);
            frontPanelLoaded.OnValueChanged += OnFrontPanelLoadedChanged;
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true,
                SelectSwitchManager.SelectSwitchMode.default_, AssignerFunctionLocation.ScreenAssigner_FrontPanel);
            EditorTypeConditionInfo.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        private void OnFrontPanelLoadedChanged(string name, bool loaded)
        {
            if (loaded)
            {
                // Queues Show on the window's dispatcher rather than calling it from the
                // value-change callback.
                Dispatcher.BeginInvoke((Action) ShowWindow);
            }
        }

        private void MakeInitialAssignments(object sender, EventArgs e)
        {
            // Unsubscribing first makes the assignment happen only once even if the event is
            // raised again.
            EditorTypeConditionInfo.OnMakeInitialAssignments -= MakeInitialAssignments;
            var overviewBank =
                new ControlGroupId("OverviewBay", AssignerRegularity.Bank, 2, 0);
            var overviewBankFunctionsGroup = new FunctionGroupId("OverviewBayFunctions",
                AssignerRegularity.ScreenAssigner_FrontPanel, 0, 0);
            Singleton<GroupManager>.Instance.Assign(overviewBank, overviewBankFunctionsGroup);
        }

        /// <summary>
        /// This method will send the handle of our overview window over to the client.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Read in Loaded, when the window's native source already exists, so the handle is a
            // real window.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            windowHandle.Value = handle;
        }

        private void m_OverviewGrid_TouchMove(object sender, TouchEventArgs e)
        {
            if (null != touchStart)
            {
                // Positive when the finger moves up; e.g. start Y 300, current Y 270 gives 30.
                var num = touchStart.Position.Y - e.GetTouchPoint(this).Position.Y;
                if (!isScrolling)
                {
                    if (Math.Abs(num) > 20.0)
                    {
                        isScrolling = true;
                        // Re-anchoring at the threshold point keeps the content from jumping by
                        // the 20 units already dragged.
                        touchStart = e.GetTouchPoint(this);
                        return;
                    }
                }
                else
                {
                    // E.g. anchor Y 270, current 250, starting offset 100: scrolls to 120.
                    num += scrollStartOffset;
                    MainViewer.ScrollToVerticalOffset(num);
                }
            }
        }

        private void m_OverviewGrid_TouchDown(object sender, TouchEventArgs e)
        {
            {
                // Offset captured here is the base for every later drag offset.
                scrollStartOffset = MainViewer.ContentVerticalOffset;
                touchStart = e.GetTouchPoint(this);
                isScrolling = false;
            }
        }

        private void LinkMode_OnOutputValueChanged(object sender, OutputValueChangedArgs e)
        {
            PathLinkMode result;
            // Values that are not strings or not PathLinkMode names are ignored.
            if (!Enum.TryParse(e.Value as string, out result))
                return;
            if (result == PathLinkMode.None)
            {
                OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                pathLinkAssigned = false;
            }
            else
            {
                if (pathLinkAssigned)
                    return;
                OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false,
                    SelectSwitchManager.SelectSwitchMode.latched, AssignerFunctionLocation.ScreenAssigner_FrontPanel);
                pathLinkAssigned = true;
            }
        }

        private void ShowWindow()
        {
            this.Show();
        }
    }
}
