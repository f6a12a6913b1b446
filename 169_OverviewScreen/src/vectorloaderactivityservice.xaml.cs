/*
 * Bank control for the overview that stays collapsed until one of its child controls is visible.
 * Outside design mode, it creates a local assigner control that is assigned to
 * AssignGuiBankToScreen. When initial assignments are requested, it registers its bank's twelve
 * strip select switches with the shared bank select-switch manager and assigns each strip's global
 * controls to its functions. A touch or left click sends the layer position of the bank's first
 * strip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.BrariTor.Views;

namespace OverviewScreen
{
	/// <summary>
	/// Interaction logic for overviewchannelgroup.xaml
	/// </summary>
	public partial class VectorLoaderActivityService
	{
		private readonly AutoEventAssignerControl m_AssignerControl;

		public VectorLoaderActivityService()
		{
			InitializeComponent();

			// Collapsed by default; ChannelBar_VisibleChanged shows the control once any listed
			// child becomes visible.
			Visibility = Visibility.Collapsed;

			// In the designer no assigner control is created or assigned, and m_AssignerControl
			// stays null.
			if (DesignerProperties.GetIsInDesignMode(this) == false)
			{
				m_AssignerControl = new AutoEventAssignerControl("ChannelGroupAssignBankToScreenControl", AssignerRegularity.Local);
				Assigner.TheAssigner.AssignByName(m_AssignerControl, "AssignGuiBankToScreen", AssignerRegularity.ControlGroup, 0, 1, AssignerFunctionLocation.Sim);

				DeploymentEditorActivityService.OnMakeInitialAssignments += MakeInitialAssignments;
			}
		}

		#region Props

		/// <summary>
		/// Bank is 1-based and defaults to 1; it feeds the two-digit name prefix and the layer
		/// position.
		/// </summary>
		public static readonly DependencyProperty BankProperty = DependencyProperty.Register("Bank", typeof(int), typeof(VectorLoaderActivityService), new FrameworkPropertyMetadata(1));
		public static readonly DependencyProperty ControlGroupKeyProperty = DependencyProperty.Register("ControlGroupKey", typeof(string), typeof(VectorLoaderActivityService), new FrameworkPropertyMetadata("#ControlGroupKey#"));

		public int Bank
		{
			get { return (int)GetValue(BankProperty); }
			set { SetValue(BankProperty, value); }
		}
		public string ControlGroupKey
		{
			get { return (string)GetValue(ControlGroupKeyProperty); }
			set { SetValue(ControlGroupKeyProperty, value); }
		}

		#endregion

		private void MakeInitialAssignments(object sender, EventArgs e)
		{
			// Unsubscribing first makes the registration and assignments run only once for this
			// control.
			DeploymentEditorActivityService.OnMakeInitialAssignments -= MakeInitialAssignments;

			var groupAssigner = new OverviewBankGroupAssigner(ControlGroupKey, "OverviewFunctions", Bank, false);

			//a list of the functions in the bank that need addressing when the bank group is assigned
			var funcs = new System.Collections.Generic.List<NetworkFunctionId>();
			// Twelve strips per bank with strip indices 1 to 12. Bank 3, for example, gives
			// "OverviewBank03.SelectSwitch" for each of them.
			for(int i = 0; i < 12; i++)
				funcs.Add(new NetworkFunctionId("OverviewBank" + Bank.ToString("D2") + ".SelectSwitch", AssignerRegularity.Strip, 1 + i, 0, AssignerFunctionLocation.Console));
			
			BankSelectSwitchManager manager = (BankSelectSwitchManager)OverviewBankSelectSwitchManager.Instance;
			manager.AddBank(Bank, funcs, groupAssigner);
			
			// Each strip index 1 to 12 pairs that strip's GlobalStripControls group with its
			// GlobalStripFunctions group under the same bank prefix.
			for(int i = 0; i < 12; i++)
				GroupManager.Instance.Assign(new ControlGroupId("OverviewBank" + Bank.ToString("D2") + ".GlobalStripControls", AssignerRegularity.Strip, i + 1, 0), 
					new FunctionGroupId("OverviewBank" + Bank.ToString("D2") + ".GlobalStripFunctions", AssignerRegularity.Strip, i + 1, 0));
		}

		private void ChannelBar_VisibleChanged(object sender, RoutedEventArgs e)
		{
			// Any one visible child shows the whole bank, and it collapses only when all twelve
			// are not visible.
			if(channelBarName.Visibility == Visibility.Visible ||
				gainFaderControl.Visibility == Visibility.Visible ||
				phaseReverseControl.Visibility == Visibility.Visible ||
				isolateControl.Visibility == Visibility.Visible ||
				muteControl.Visibility == Visibility.Visible ||
				solo.Visibility == Visibility.Visible ||
				mic.Visibility == Visibility.Visible ||
				peakControl.Visibility == Visibility.Visible ||
				LineTrimFader.Visibility == Visibility.Visible ||
				channelName.Visibility == Visibility.Visible ||
				metersLabel.Visibility == Visibility.Visible ||
				group.Visibility == Visibility.Visible)
			{
				Visibility = Visibility.Visible;
				return;
			}
			Visibility = Visibility.Collapsed;
		}

		private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			SendBankPosition();
		}

		private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SendBankPosition();
		}

		private void SendBankPosition()
		{
			// The position is the zero-based index of the bank's first strip at twelve strips per
			// bank: Bank 1 sends 0 and Bank 3 sends 24.
			m_AssignerControl.Send(new LayerPositionValueEventArgs("OverviewNoPadding", (Bank - 1) * 12));
		}
	}
}
