/*
 * Hosts one bank of twelve channel bars on the overview screen and shows itself only while at
 * least one of them is visible. At run time the constructor creates an assigner control, assigns
 * it by name and subscribes to the initial-assignment event. When that event fires, OnAssign
 * builds a group assigner for the bank, registers twelve select-switch ids with the select switch
 * manager and pairs twelve control groups with twelve function groups. A touch or left mouse press
 * sends the bank's first layer position through the assigner control.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Views;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
	/// <summary>
	/// Interaction logic for AssistantOptionsBuilderType.xaml
	/// </summary>
	public partial class AssistantOptionsBuilderType : UserControl
	{
		private readonly AutoEventAssignerControl _control;

		/// <summary>
		/// Defaults to 1; OnAssign and DetachContext both read it, so it must be set before the
		/// initial-assignment event fires.
		/// </summary>
		public static readonly DependencyProperty BankProperty = DependencyProperty.Register("Bank", typeof(int), typeof(AssistantOptionsBuilderType), new FrameworkPropertyMetadata(1));
		/// <summary>
		/// Used as the group key in OnAssign if no value is set.
		/// </summary>
		public static readonly DependencyProperty ControlGroupKeyProperty = DependencyProperty.Register("ControlGroupKey", typeof(string), typeof(AssistantOptionsBuilderType), new FrameworkPropertyMetadata("#ControlGroupKey#"));

		public AssistantOptionsBuilderType()
		{
			InitializeComponent();

			// Starts hidden until ChannelBar_VisibleChanged sees a visible bar.
			this.Visibility = Visibility.Collapsed;

			// The assigner setup runs only at run time; in the designer _control stays null.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				_control = new AutoEventAssignerControl("ChannelGroupAssignBankToScreenControl", AssignerRegularity.OverviewGroup, 0, 0);
				Assigner.TheAssigner.AssignByName(_control, "AssignGuiBankToScreen", AssignerRegularity.LayerIndexed, 0, 1, AssignerFunctionLocation.MasterOrLocal);
				TextFileSiteBuilderType.OnMakeInitialAssignments += OnAssign;
			}
		}

		public int Bank
		{
			get
			{
				return (int)GetValue(BankProperty);
			}
			set
			{
				SetValue(BankProperty, value);
			}
		}
		public string ControlGroupKey
		{
			get
			{
				return (string)GetValue(ControlGroupKeyProperty);
			}
			set
			{
				SetValue(ControlGroupKeyProperty, value);
			}
		}

		void OnAssign()
		{
			// Unsubscribing first means this bank's assignments are made only once, even if the
			// event is raised again.
			TextFileSiteBuilderType.OnMakeInitialAssignments -= OnAssign;

			OverviewBankGroupAssigner g = new OverviewBankGroupAssigner(ControlGroupKey, "OverviewFunctions", Bank, false);

			List<NetworkFunctionId> cs = new List<NetworkFunctionId>();
			// Builds ids with indices 1 to 12; for Bank 3 the name is
			// "OverviewBank03.SelectSwitch".
			for (int i = 0; i < 12; ++i)
				cs.Add(new NetworkFunctionId($"OverviewBank{Bank:D2}.SelectSwitch", AssignerRegularity.Permanent, 1 + i, 0, AssignerFunctionLocation.LocalOnly));

			OverviewBankSelectSwitchManager.Instance.AddBank(Bank, cs, g);
			// Control group i is paired with the function group of the same index, 1 to 12.
			for (int i = 0; i < 12; ++i)
				Singleton<GroupManager>.Instance.Assign(new ControlGroupId($"OverviewBank{Bank:D2}.GlobalStripControls", AssignerRegularity.Permanent, 1 + i, 0),
				                                        new FunctionGroupId($"OverviewBank{Bank:D2}.GlobalStripFunctions", AssignerRegularity.Permanent, 1 + i, 0));
		}

		private void ChannelBar_VisibleChanged(object sender, RoutedEventArgs e)
		{
			// Re-checks all twelve bars on each change, so one visible bar keeps the control
			// shown.
			if (channelBar1.Visibility == Visibility.Visible ||
				channelBar2.Visibility == Visibility.Visible ||
				channelBar3.Visibility == Visibility.Visible ||
				channelBar4.Visibility == Visibility.Visible ||
				channelBar5.Visibility == Visibility.Visible ||
				channelBar6.Visibility == Visibility.Visible ||
				channelBar7.Visibility == Visibility.Visible ||
				channelBar8.Visibility == Visibility.Visible ||
				channelBar9.Visibility == Visibility.Visible ||
				channelBar10.Visibility == Visibility.Visible ||
				channelBar11.Visibility == Visibility.Visible ||
				channelBar12.Visibility == Visibility.Visible)
			{
				this.Visibility = Visibility.Visible;
			}
			else
			{
				this.Visibility = Visibility.Collapsed;
			}
		}

		private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			DetachContext();
		}

		private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DetachContext();
		}

		private void DetachContext()
		{
			// Sends the bank's first position: Bank 1 gives 0, Bank 2 gives 12.
			_control.Send(new LayerPositionValueEventArgs("OverviewNoPadding", (Bank - 1) * 12));
		}
	}
}
