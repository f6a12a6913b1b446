/*
 * Code-behind for a window that wraps two shared values, OverviewHandle and FPLoaded, and shows
 * itself once FPLoaded reports true. When the emulator factory raises OnMakeInitialAssignments, it
 * makes one control-to-function group assignment and then unsubscribes. TouchDown records the
 * start point and scroll offset that TouchMove builds on. TouchMove turns a vertical drag on the
 * overview grid into scrolling only after a 20-unit dead zone. A link-mode output value switches a
 * PathLink call on or off, and a flag keeps it from being repeated.
 */
using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.NetworkTypes;

using System;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Markup = System.Windows.Markup;

using Info = System.Diagnostics;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using System.Windows;
using System.Windows.Controls;

namespace OverviewScreen
{
    partial class DialogRegistryTree          
    {
        private MenuContextRegistryTree<IntPtr>       overviewHandle;
        private MenuContextRegistryTree<bool>         frontPanelLoaded;
        
        private TouchPoint  touchStart;
        private double      scrollStartOffset;
        private bool        isTouching;
        private bool        pathLinkAssigned;

        #region Constructors
        
        public DialogRegistryTree()
	    {
            InitializeComponent();

            overviewHandle    = new MenuContextRegistryTree<IntPtr>("OverviewHandle", AssignerFunctionLocation.PmmHmi);

            frontPanelLoaded   = new MenuContextRegistryTree<bool>("FPLoaded", AssignerFunctionLocation.PmmHmi);
            // Every change of FPLoaded is routed to FrontPanelLoaded_Changed.
            frontPanelLoaded.childUrl   += FrontPanelLoaded_Changed;
           
            XmlFileStreamRegistryTree.QuoteDisk.SortForm("StripControls", 0, true, SelectionAttributeRegistryTree.ClientDesignerRegistryTree.Monitor, AssignerFunctionLocation.PmmHmi);

            EmulatorFactoryRegistryTree.OnMakeInitialAssignments += MakeInitialAssignments;
        }

        #endregion

        #region Event Handlers

        private void FrontPanelLoaded_Changed(string name, bool loaded)
        {
            if (loaded == true)
            {
                // BeginInvoke queues Show on the window's dispatcher, so it runs on the UI thread
                // whatever thread raised the change. A false value is ignored, so the window is
                // never hidden here.
                Dispatcher.BeginInvoke(new Action(ShowWindow));
            }
        }

        #endregion

        private void MakeInitialAssignments()
        {
            // Unsubscribing first makes the assignment run once even if the event is raised again.
            EmulatorFactoryRegistryTree.OnMakeInitialAssignments -= MakeInitialAssignments;

            
            ControlGroupId    controlGroup    = new ControlGroupId("OverviewBay", AssignerRegularity.Network,  2);
            FunctionGroupId   functionGroup   = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Factory);
            
            
            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroup, functionGroup);
        }

   
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            
            // A window handle exists only after the window is loaded, so it is published here
            // rather than in the constructor.
            overviewHandle.QuoteSymbol   = handle;
        }

        /// <summary>
        /// Until the drag passes 20 units from the touch-down point, nothing scrolls. Then the
        /// start point is reset to the current position, so the dead zone adds no jump. Each later
        /// move scrolls to the saved offset plus start Y minus current Y. Example: with a saved
        /// offset of 100, moving the finger 50 units up from the new start scrolls to 150.
        /// </summary>
        private void m_OverviewGrid_TouchMove(object sender, TouchEventArgs e)
        {
            // touchStart stays null until the first TouchDown, so moves before any touch-down are
            // ignored.
            if (touchStart != null)
            {
                System.Windows.Point    startPosition  = touchStart.Position;
                double                  offset         = startPosition.Y - e.GetTouchPoint(this).Position.Y;

                if (!isTouching)
                {
                    // Minimum threshold.
                    // Less prone to defect an inaccurate user press for scrolling.
                    if (Math.Abs(offset) > 20)
                    {
                        isTouching      = true;
                        touchStart      = e.GetTouchPoint(this);
                    }
                }
                else
                {
                    offset += scrollStartOffset;

                    m_ScrollViewer.ScrollToVerticalOffset(offset);
                }
            }
        }

        /// <summary>
        /// Each new touch saves the current scroll offset and start point and re-arms the dead
        /// zone.
        /// </summary>
        private void m_OverviewGrid_TouchDown(object sender, TouchEventArgs e)
        {
            scrollStartOffset   = m_ScrollViewer.ContentVerticalOffset;
            touchStart          = e.GetTouchPoint(this);
            isTouching = false;
        }

        private void LinkMode_OnOutputValueChanged(object sender, PRIRORA.BrariTor.Views.OutputValueChangedArgs e)
        {
            string linkMode = e.Value as string;
            PathLinkMode pathLinkMode;
            // Values that are not strings, or not PathLinkMode names, fail TryParse and are
            // ignored.
            if(Enum.TryParse(linkMode,out pathLinkMode))
            {
                if (pathLinkMode == PathLinkMode.Off)
                {
                    // Off calls RebuildImage for PathLink and clears the flag, so the next non-Off
                    // mode makes the PathLink call again.
                    XmlFileStreamRegistryTree.QuoteDisk.RebuildImage("PathLink", 0);
                    pathLinkAssigned     = false;
                }  
                else  
                {
                    // Moving between two non-Off modes makes no second call, because the flag is
                    // already set.
                    if(!pathLinkAssigned)
                    {
                        XmlFileStreamRegistryTree.QuoteDisk.QuoteSymbol("PathLink", 0, false, SelectionAttributeRegistryTree.ClientDesignerRegistryTree.Log, AssignerFunctionLocation.PmmHmi, null, null);
                        pathLinkAssigned    = true;
                    }
                }
            }
        }

        private void ShowWindow()
        {
            Show();
        }
    }
}
