using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace OverviewScreen
{
    /// <summary>
    /// Hiding the Overview channel group when the library is not loaded.
    /// </summary>
    public partial class DomainTokenConditionInfo : System.Windows.Controls.UserControl
    {
        #region Fields

        #region AutoEventAssigner fields

        /// <summary>
        /// Switches GUI bankset and VCA GUI group.
        /// </summary>
        readonly AutoEventAssignerControl activeManager = null;

        #endregion

        #endregion

        #region Public properties

        #region Bank property

        /// <summary>
        /// Bank property definition.
        /// </summary>
        public static readonly DependencyProperty BankProperty = DependencyProperty.Register("Bank", typeof(int), typeof(OverviewScreen.DomainTokenConditionInfo),
            new FrameworkPropertyMetadata((int)1));

        /// <summary>
        /// Gets or sets bank number shown by this channel group.
        /// </summary>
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

        #endregion

        #region ControlGroupKey

        /// <summary>
        /// Holds the key passed to the bank state assigner; it is read once, when initial
        /// assignments are made, so later changes do not re-route state messages.
        /// </summary>
        public static readonly DependencyProperty ControlGroupKeyProperty = DependencyProperty.Register("ControlGroupKey", typeof(string), typeof(OverviewScreen.DomainTokenConditionInfo),
            new FrameworkPropertyMetadata("#ControlGroupKey#"));

        /// <summary>
        /// Gets or sets control group key shown by this channel group.
        /// </summary>
        public string ControlGroupKey
        {
            get => (string)GetValue(ControlGroupKeyProperty);
            set => SetValue(ControlGroupKeyProperty, value);
        }

        #endregion
        #endregion

        /// <summary>
        /// Starts collapsed and becomes visible only through ChannelBar_VisibleChanged once at
        /// least one strip is visible.
        /// </summary>
        public DomainTokenConditionInfo()
        {
            InitializeComponent();

            // hide the channel group when the library is not loaded
            Visibility = Visibility.Collapsed;

            // In the designer no assigners are created, so activeManager stays null there and a
            // click or touch would fail in ViewCommand.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                #region Assigners initialization

                // assign control to select bank
                activeManager = new AutoEventAssignerControl("ChannelGroupAssignBankToScreenControl", AssignerRegularity.Global, 0, 0);
                Assigner.TheAssigner.AssignByName(activeManager, "AssignGuiBankToScreen",
                    AssignerRegularity.Location, 0, 1, AssignerFunctionLocation.Central);

                // Assignments wait for the main window's initial-assignment event, by which time
                // Bank and ControlGroupKey set from XAML are in place.
                EditorTypeConditionInfo.OnMakeInitialAssignments += MakeInitialAssignments;

                #endregion
            }
        }

        /// <summary>
        /// Makes assignments in OnMakeInitialAssignments event of the parent MainWindow.
        /// </summary>
        private void MakeInitialAssignments(object sender, EventArgs e)
        {
            // Unsubscribes first so the bank is added to the select switch manager and the groups
            // are assigned only once per instance.
            EditorTypeConditionInfo.OnMakeInitialAssignments -= MakeInitialAssignments;

            // assigner for bank state messages going from VCA to GUI
            var extensionAssigner = new OverviewBankGroupAssigner(ControlGroupKey, "OverviewFunctions", Bank, false);

            // prepare bank select switch functions
            var bankSelectSwitchFunctionIds = new List<NetworkFunctionId>();
            // One select switch function per strip; strips are numbered 1 to 12, matching the
            // twelve strip panels of the grid.
            for(int i = 0; i < 12; ++i)
            {
                // The bank number is zero-padded to two digits, so bank 3 gives
                // "OverviewBank03.SelectSwitch".
                bankSelectSwitchFunctionIds.Add(new NetworkFunctionId("OverviewBank" + Bank.ToString("D2") + ".SelectSwitch",
                    AssignerRegularity.Strip, 1 + i, 0, AssignerFunctionLocation.Left));
            }
            
            // connects the extension assigner to the select switch manager of this bank, signals state will be updated with state messages
            OverviewBankSelectSwitchManager.Instance.AddBank(Bank, bankSelectSwitchFunctionIds, extensionAssigner);

            // group assignment of peripheral functions
            for(int i = 0; i < 12; ++i)
            {
                // Ties each strip's control group to the function group with the same bank name
                // and strip number.
                Singleton<GroupManager>.Instance.Assign(new ControlGroupId("OverviewBank" + Bank.ToString("D2") + ".GlobalStripControls", AssignerRegularity.Strip, 1 + i, 0),
                    new FunctionGroupId("OverviewBank" + Bank.ToString("D2") + ".GlobalStripFunctions", AssignerRegularity.Strip, 1 + i, 0));
            }
        }

        /// <summary>
        /// Shows and hides the channel group when setting up or closing the library.
        /// </summary>
        private void ChannelBar_VisibleChanged(object sender, RoutedEventArgs e)
        {
            // The group is visible while any of its twelve strips is visible and collapses only
            // when all twelve are hidden.
            if (childContainer.Visibility == Visibility.Visible ||
                linePosition.Visibility == Visibility.Visible ||
                activeLine.Visibility == Visibility.Visible ||
                nextHandler.Visibility == Visibility.Visible ||
                reasonSet.Visibility == Visibility.Visible ||
                currentCaption.Visibility == Visibility.Visible ||
                lastContainer.Visibility == Visibility.Visible ||
                filterSet.Visibility == Visibility.Visible ||
                previousNames.Visibility == Visibility.Visible ||
                wrapperHeader.Visibility == Visibility.Visible ||
                timerHeader.Visibility == Visibility.Visible ||
                keywordsToken.Visibility == Visibility.Visible)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }

        #region Mouse handling

        private void UserControl_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            ViewCommand();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewCommand();
        }

        private void ViewCommand()
        {
            // Scrolls to the first channel of this bank: bank 1 gives position 0, bank 3 gives 24,
            // since each bank holds twelve channels.
            activeManager.Send(new LayerPositionValueEventArgs("OverviewNoPadding", (Bank - 1) * 12));
        }

        #endregion
    }
}
