using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace OverviewScreen
{
    /// <summary>
    /// Control grouping the channel bars of one bank.
    /// </summary>
    public partial class ProjectHelperServerLayout : UserControl
    {
        /// <summary>
        /// Control that assigns the bank of this channel group to the screen.
        /// </summary>
        private readonly AutoEventAssignerControl bankAssigner;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectHelperServerLayout()
        {
            this.InitializeComponent();
            // Collapsed, unlike the hidden bars, so a group with no visible bar takes no space.
            this.Visibility = System.Windows.Visibility.Collapsed;
            // Designer mode skips the assigner, leaving bankAssigner null there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.bankAssigner = new AutoEventAssignerControl("ChannelGroupAssignBankToScreenControl", AssignerRegularity.GuiControl, 0, 0);
                Assigner.TheAssigner.AssignByName(this.bankAssigner, "AssignGuiBankToScreen", AssignerRegularity.Regular, 0, 1, AssignerFunctionLocation.Gui);
                // Setup is deferred until initial assignments are made, when ControlGroupKey and
                // Bank hold their final values.
                ActionServerLayout.OnMakeInitialAssignments += this.MakeInitialAssignment;
            }
        }

        /// <summary>
        /// Dependency property of <see cref="Bank"/>
        /// </summary>
        public static readonly DependencyProperty BankProperty = DependencyProperty.Register(
            "Bank",
            typeof(int),
            typeof(ProjectHelperServerLayout),
            new FrameworkPropertyMetadata(1));

        /// <summary>
        /// Bank of the channel group.
        /// </summary>
        public int Bank
        {
            get {
                return (int)this.GetValue(BankProperty);
            }

            set {
                this.SetValue(BankProperty, value);
            }
        }

        /// <summary>
        /// Dependency property of <see cref="ControlGroupKey"/>
        /// </summary>
        public static readonly DependencyProperty ControlGroupKeyProperty = DependencyProperty.Register(
            "ControlGroupKey",
            typeof(string),
            typeof(ProjectHelperServerLayout),
            new FrameworkPropertyMetadata("#ControlGroupKey#"));

        /// <summary>
        /// Key of the control group.
        /// </summary>
        public string ControlGroupKey
        {
            get {
                return (string)this.GetValue(ControlGroupKeyProperty);
            }

            set {
                this.SetValue(ControlGroupKeyProperty, value);
            }
        }

        /// <summary>
        /// AssignEvent caller with appropriate values.
        /// </summary>
        private void MakeInitialAssignment()
        {
            // Unsubscribes first so the initial assignment runs only once per group and the static
            // event no longer holds this instance.
            ActionServerLayout.OnMakeInitialAssignments -= this.MakeInitialAssignment;
            new GraphicsAssigner.ImageQueue(this.ControlGroupKey, "OverviewFunctions", this.Bank, false);
        }

        /// <summary>
        /// Update VisibilityLed state corresponding to visibilities of inner channel bars.
        /// </summary>
        private void ChannelBar_VisibleChanged(object sender, RoutedEventArgs e)
        {
            // The group shows while at least one of its twelve bars is Visible; hidden bars do not
            // count.
            if (this.m_audioChannelBar.Visibility == System.Windows.Visibility.Visible || this.m_audioChannelBarLink.Visibility == System.Windows.Visibility.Visible ||
                this.m_fbrChannelBar.Visibility == System.Windows.Visibility.Visible || this.m_gpChannelBar.Visibility == System.Windows.Visibility.Visible ||
                this.m_nominalChannelBar.Visibility == System.Windows.Visibility.Visible || this.m_nominalChannelBarLink.Visibility == System.Windows.Visibility.Visible ||
                this.m_redundanceIChannelBar.Visibility == System.Windows.Visibility.Visible || this.m_rfChannelBar.Visibility == System.Windows.Visibility.Visible ||
                this.m_sbChannelBar.Visibility == System.Windows.Visibility.Visible || this.m_sbr10ChannelBar.Visibility == System.Windows.Visibility.Visible ||
                this.m_sbr16ChannelBar.Visibility == System.Windows.Visibility.Visible || this.m_sbr8ChannelBar.Visibility == System.Windows.Visibility.Visible)
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Assign the bank of this channel group to the screen.
        /// </summary>
        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            this.AssignBankToScreen();
        }

        /// <summary>
        /// Assign the bank of this channel group to the screen.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.AssignBankToScreen();
        }

        /// <summary>
        /// Send the position of this bank to the screen.
        /// </summary>
        private void AssignBankToScreen()
        {
            // Banks are 1-based with twelve positions each: bank 1 sends 0, bank 3 sends 24.
            this.bankAssigner.Send(new LayerPositionValueEventArgs("OverviewNoPadding", (this.Bank - 1) * 12));
        }
    }
}
