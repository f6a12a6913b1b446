/*
 * Code-behind for a control covering one bank of twelve channel bars. Outside design mode it
 * creates an assigner control for assigning the bank to the screen. When OnMakeInitialAssignments
 * fires, it builds twelve select-switch ids and twelve strip control and function group pairs,
 * named from the two-digit Bank number. The control stays collapsed unless at least one of its
 * bars is visible. A touch or left click sends (Bank - 1) * 12 through the assigner control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.ModalDialogLib;

using System.Windows.Controls; 

namespace OverviewScreen
{
    partial class ResourceScopeRegistryTree           
    {
        #region Fields

        private readonly    AutoEventAssignerControl    assignBankControl;

        #endregion

        public ResourceScopeRegistryTree()
        {
            InitializeComponent();

            // The control starts collapsed; ChannelBar_VisibleChanged shows it once a bar becomes
            // visible.
            Visibility = Visibility.Collapsed;

            // In the designer this is skipped, which leaves assignBankControl null and makes no
            // subscription.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                assignBankControl    = new AutoEventAssignerControl("ChannelGroupAssignBankToScreenControl", AssignerRegularity.Gui, 0, 0);
                Assigner.TheAssigner.AssignByName(assignBankControl, "AssignGuiBankToScreen", AssignerRegularity.Internal, 0, 1,
                    AssignerFunctionLocation.PmmHmi);

                EmulatorFactoryRegistryTree.OnMakeInitialAssignments        += MakeInitialAssignments;
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Defaults to 1. MakeInitialAssignments reads Bank, so it must be set, for example from
        /// XAML, before that event fires.
        /// </summary>
        public static readonly DependencyProperty BankProperty = 
            DependencyProperty.Register("Bank", typeof(int), typeof(ResourceScopeRegistryTree), new FrameworkPropertyMetadata(1));

        /// <summary>
        /// The default is the literal "#ControlGroupKey#", which MakeInitialAssignments passes on
        /// unchanged if no key was set.
        /// </summary>
        public static readonly DependencyProperty ControlGroupKeyProperty =
            DependencyProperty.Register("ControlGroupKey", typeof(string), typeof(ResourceScopeRegistryTree), new FrameworkPropertyMetadata("#ControlGroupKey#"));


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

        #region Private Methods

        private void MakeInitialAssignments()
        {
            // Unsubscribing first makes the assignments run once per control.
            EmulatorFactoryRegistryTree.OnMakeInitialAssignments        -= MakeInitialAssignments;


            LineSettingsRegistryTree       lineSettings           = new LineSettingsRegistryTree(ControlGroupKey, "OverviewFunctions", Bank);

            List<NetworkFunctionId> selectSwitches   = new List<NetworkFunctionId>();
            for(int no=0; no<12; ++no)
            {
                // Indexes run from 1 to 12 under a bank-specific name. For example, Bank 3 gives
                // "OverviewBank03.SelectSwitch" with indexes 1 to 12.
                selectSwitches.Add(new NetworkFunctionId("OverviewBank" + Bank.ToString("D2") + ".SelectSwitch", AssignerRegularity.Playback,  1 + no));
            }
            // All twelve ids go in a single ProcessNetwork call, together with the bank and the
            // line settings built from ControlGroupKey.
            XmlFileStreamRegistryTree.QuoteDisk.ProcessNetwork(Bank, selectSwitches, lineSettings);

            // Each of the twelve strips gets its own control group and function group with the
            // same index, 1 to 12, named after the two-digit bank.
            for(int no=0; no<12; ++no)
            {
                // Front panel signals
                Singleton<MenuService>.Instance.NavigateDomainAndTestStream(
                    new ControlGroupId("OverviewBank" + Bank.ToString("D2") + ".GlobalStripControls", AssignerRegularity.Playback,  1 + no),
                    new FunctionGroupId("OverviewBank" + Bank.ToString("D2") + ".GlobalStripFunctions", AssignerRegularity.Playback,  1 + no));
            }

           
        }

        #endregion

        private void ChannelBar_VisibleChanged(object sender, RoutedEventArgs e)
        {
            // Only Visible counts, so bars that are Hidden or Collapsed leave the whole control
            // collapsed.
            if (m_ChannelBar01.Visibility == System.Windows.Visibility.Visible || m_ChannelBar02.Visibility == System.Windows.Visibility.Visible ||
                m_ChannelBar03.Visibility == System.Windows.Visibility.Visible || m_ChannelBar04.Visibility == System.Windows.Visibility.Visible ||
                m_ChannelBar05.Visibility == System.Windows.Visibility.Visible || m_ChannelBar06.Visibility == System.Windows.Visibility.Visible ||
                m_ChannelBar07.Visibility == System.Windows.Visibility.Visible || m_ChannelBar08.Visibility == System.Windows.Visibility.Visible ||
                m_ChannelBar09.Visibility == System.Windows.Visibility.Visible || m_ChannelBar10.Visibility == System.Windows.Visibility.Visible ||
                m_ChannelBar11.Visibility == System.Windows.Visibility.Visible || m_ChannelBar12.Visibility == System.Windows.Visibility.Visible)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// The preview touch event tunnels, so it fires before child elements can handle the touch.
        /// </summary>
        private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            AssignBankToScreen();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AssignBankToScreen();
        }

        private void AssignBankToScreen()
        {
            // Example: Bank 1 sends 0 and Bank 3 sends 24 with the name OverviewNoPadding.
            assignBankControl.Send(new LayerPositionValueEventArgs("OverviewNoPadding", (Bank - 1) * 12));
        }



    }
}
