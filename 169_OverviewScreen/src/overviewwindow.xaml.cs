/*
 * Hosts the overview window. Once loaded, it publishes its native window handle to the Sim-side
 * OverviewHandle variable. It shows itself when the FPLoaded variable turns true, and it makes its
 * bay-to-screen group assignment when initial assignments are requested. The constructor also sets
 * up the shared overview select-switch manager with StripControls in bitmask mode. Touch handlers
 * give drag scrolling: TouchDown records a start point and the current offset, and TouchMove
 * scrolls only after 20 pixels of travel. A link-mode handler removes the PathLink select-switch
 * assignment on SUPER and adds it for other modes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.GUICommon;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.BrariTor.Views;

namespace OverviewScreen
{
	/// <summary>
	/// Interaction logic for OverviewWindow.xaml
	/// </summary>
	public partial class DirectoryLayoutActivityService : FrontPanelWindow
	{
		#region Member Data

		private AssignerVariable<IntPtr> m_OverviewHandle;
		private AssignerVariable<bool> m_FPLoaded;
		
		private TouchPoint m_ScrollPoint;
		private double m_Offset;
		private bool m_ScrollLocked;
		private bool isLinkCombineMode;

		#endregion // Member Data

		public DirectoryLayoutActivityService()
		{
			InitializeComponent();
			
			m_OverviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.Sim);
			m_FPLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.Sim);
			m_FPLoaded.OnValueChanged += FPLoaded_OnValueChanged;

			var switchMgr = (SelectSwitchManager)OverviewBankSelectSwitchManager.Instance;
			switchMgr.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.AS_BITMASK, AssignerFunctionLocation.Sim);

			DeploymentEditorActivityService.OnMakeInitialAssignments += MakeInitialAssignments;
		}

		/// <summary>
		/// The value change can arrive off the UI thread, so Show is queued on the window's
		/// dispatcher rather than called here; a false value does nothing.
		/// </summary>
		private void FPLoaded_OnValueChanged(string name, bool loaded)
		{
			if(loaded)
				Dispatcher.BeginInvoke(new Action(LoadOverview));
		}

		private void LoadOverview()
		{
			Show();
		}

		private void MakeInitialAssignments(object sender, EventArgs e)
		{
			// Unsubscribing first means the bay assignment is made only once, even if the event is
			// raised again.
			DeploymentEditorActivityService.OnMakeInitialAssignments -= MakeInitialAssignments;

			var controls = new ControlGroupId("OverviewBay", AssignerRegularity.Bay, 2);
			var funcs = new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Screen);
			GroupManager.Instance.Assign(controls, funcs);
		}

		#region Event Handlers

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var hWndSource = new System.Windows.Interop.WindowInteropHelper(this);
			var wndHandle = hWndSource.Handle;

			m_OverviewHandle.Value = wndHandle;
		}

		private void m_OverviewGrid_TouchMove(object sender, TouchEventArgs e)
		{
			// m_ScrollPoint stays null until the first TouchDown, so earlier moves are ignored.
			if(m_ScrollPoint != null)
			{
				var offset = m_ScrollPoint.Position.Y - e.GetTouchPoint(this).Position.Y;
				if(!m_ScrollLocked)
				{
					if(Math.Abs(offset) > 20) //there must be 20px of movement before we'll start scrolling the view
					{
						m_ScrollLocked = true;
						// Resetting the reference point to where the threshold was crossed stops
						// the first 20 pixels showing up as a jump. With m_Offset 100, a lock at
						// Y=300 and the finger at Y=250, the offset is 50+100=150.
						m_ScrollPoint = e.GetTouchPoint(this);
					}
				}
				else
				{
					offset += m_Offset;
					m_Scroller.ScrollToVerticalOffset(offset);
				}
			}
		}

		private void m_OverviewGrid_TouchDown(object sender, TouchEventArgs e)
		{
			m_Offset = m_Scroller.ContentVerticalOffset;
			m_ScrollPoint = e.GetTouchPoint(this);
			m_ScrollLocked = false;
		}
		
		private void LinkMode_OnOutputValueChanged(object sender, OutputValueChangedArgs e)
		{
			PathLinkMode enumMode;
			// Values that are not strings become null and fail the parse, so they are ignored.
			if(Enum.TryParse(e.Value as string, out enumMode))
			{
				if(enumMode == PathLinkMode.SUPER)
				{
					((SelectSwitchManager)OverviewBankSelectSwitchManager.Instance).DeAssign("PathLink", 0);
					// isLinkCombineMode records whether PathLink is currently assigned, so
					// repeated non-SUPER values do not assign it again.
					isLinkCombineMode = false;
				}
				else if(!isLinkCombineMode)
				{
					((SelectSwitchManager)OverviewBankSelectSwitchManager.Instance).Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.AUTO, AssignerFunctionLocation.Sim, null, null, null);
					isLinkCombineMode = true;
				}
			}
		}

		#endregion //Event Handlers
	}
}
