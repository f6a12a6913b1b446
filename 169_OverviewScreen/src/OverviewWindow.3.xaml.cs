/*
 * Manages the overview window, which stays hidden until the shared "FPLoaded" variable turns true
 * and then shows itself on its dispatcher. On load it publishes its native handle through the
 * "OverviewHandle" variable. It makes the OverviewBay group assignment once when the site builder
 * raises its event. Touch drags on the grid scroll the viewer vertically after a 20-unit
 * threshold. The link-mode callback assigns or de-assigns the "PathLink" select switch.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.BrariTor.Views;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;


namespace OverviewScreen
{
    

    /// <summary>
    /// This window is the entire client overview that allows the user to select which functions are to be made available
    /// on the console panel.
    /// </summary>
    public partial class MenuStackBuilderType
    {
        /*=======================================================================================================*\
	    |
	    |                                      Private Variables
	    |
        \*=======================================================================================================*/

        private AssignerVariable<IntPtr> m_WindowHandle;   // The handle of the window as an integer
        private AssignerVariable<bool> m_FpLoaded;             // Flag for FP loaded
        /// <summary>
        /// Drag state set by TouchDown and read by TouchMove: the reference touch point, the
        /// scroller offset when the drag began, and whether the drag has passed the threshold.
        /// </summary>
        private TouchPoint m_LastTouchPoint;
        private double m_StartScrollOffset;
        private bool m_IsScrolling;

        /// <summary>
        /// Set while "PathLink" is assigned, so repeated non-OFF modes do not assign it again.
        /// </summary>
        private bool m_PathLinkAssigned;

        /*=======================================================================================================*\
	    |
	    |                                           Constructor
	    |
        \*=======================================================================================================*/

        /// <summary>
        /// Constructor of the overview window.
        /// </summary>
        public MenuStackBuilderType()
        {
            InitializeComponent();

            m_WindowHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.GUI);
            m_FpLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.GUI);
            // Subscribing here means the window is shown as soon as the variable reports true.
            m_FpLoaded.OnValueChanged += FpLoaded_OnValueChanged;

            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true,
                SelectSwitchManager.SelectSwitchMode.Auto, AssignerFunctionLocation.GUI);

            TextFileSiteBuilderType.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        private void FpLoaded_OnValueChanged(string name, bool value)
        {
            // A false value never hides the window; it is simply ignored.
            if (value == false) return;

            // Show is queued on the window's dispatcher instead of being called inside the
            // value-changed callback.
            Dispatcher.BeginInvoke((Action)ShowWindow);
        }

        private void MakeInitialAssignments()
        {
            // The handler unsubscribes itself first, so this assignment runs once per
            // subscription.
            TextFileSiteBuilderType.OnMakeInitialAssignments -= MakeInitialAssignments;

            var gid = new ControlGroupId("OverviewBay", AssignerRegularity.Dynamic, 2);
            var fid = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Fixed);

            Singleton<GroupManager>.Instance.Assign(gid, fid);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Send window handle to console
            IntPtr handle = new WindowInteropHelper(this).Handle;
            // The handle is read in Loaded rather than in the constructor, where the window has
            // not been loaded yet.
            m_WindowHandle.Value = handle;
        }

        /*=======================================================================================================*\
        |
	    |                                         Touch Events
	    |
        \*=======================================================================================================*/

        private void m_OverviewGrid_TouchMove(object sender, TouchEventArgs e)
        {
            // No touch has gone down yet, so there is nothing to measure against.
            if (m_LastTouchPoint != null)
            {
                double temp;
                // Positive when the finger moves up, which scrolls the content down.
                temp = m_LastTouchPoint.Position.Y - e.GetTouchPoint(this).Position.Y;

                if (!m_IsScrolling)
                {
                    if (Math.Abs(temp) > 20)
                    {
                        m_IsScrolling = true;
                        // Resetting the reference point here means the 20 units spent crossing the
                        // threshold are not applied, so the content does not jump.
                        m_LastTouchPoint = e.GetTouchPoint(this);
                    }
                    return;
                }
                
                // Example: start offset 100, reference Y 300, finger at 250 gives offset 150.
                temp += m_StartScrollOffset;
                m_OverviewScroller.ScrollToVerticalOffset(temp);    
            }
        }

        private void m_OverviewGrid_TouchDown(object sender, TouchEventArgs e)
        {
            
            // Each new touch captures the current offset as the base and re-arms the threshold.
            m_StartScrollOffset = m_OverviewScroller.ContentVerticalOffset;
            m_LastTouchPoint = e.GetTouchPoint(this);
            m_IsScrolling = false;
        }


        /// <summary>
        /// Callback for the connection mode InvisibleInput.
        /// </summary>
        private void LinkMode_OnOutputValueChanged(object sender, OutputValueChangedArgs e)
        {
            PathLinkMode linkMode;
            // Values that do not parse as a PathLinkMode leave the assignment unchanged.
            if (Enum.TryParse(e.Value as string, out linkMode))
            {
                if (linkMode != PathLinkMode.OFF)
                {
                    if (m_PathLinkAssigned)
                        return;

                    OverviewBankSelectSwitchManager.Instance.Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.Timeout);
                    m_PathLinkAssigned = true;
                }
                else
                {
                    // Runs for OFF even when nothing is assigned, and clears the flag so a later
                    // non-OFF mode assigns again.
                    OverviewBankSelectSwitchManager.Instance.DeAssign("PathLink", 0);
                    m_PathLinkAssigned = false;
                }
            }
        }

        private void ShowWindow()
        {
            Show();
        }
    }
}
