/*
 * A user control for one bank of channel bars that stays collapsed until at least one of its
 * twelve channel bars is visible. Outside the designer, the constructor creates an assigner
 * control, assigns it by name, and defers creating an AssistantProvider until the initial
 * assignments event fires. The provider is built from the Bank and ControlGroupKey dependency
 * properties. A touch or left mouse press on the control sends an "OverviewNoPadding" layer
 * position derived from Bank through the assigner control.
 */
namespace OverviewScreen
{
    using System.ComponentModel;
    using System.Windows.Input;

    using AssignerGroups;
    using GraphicsAssigner;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    #region

    using System.Windows;
    using System.Windows.Controls;

    #endregion

    // ----------------------------------------------------------------------
    /// <summary>
    /// Interaction logic for FileStack.xaml
    /// </summary>
    // ======================================================================
    public partial class FileStack : UserControl
    {
        /// <summary>
        /// Only assigned outside design mode, so it stays null in the designer.
        /// </summary>
        private readonly AutoEventAssignerControl assignBankControl;

        public FileStack()
        {
            this.InitializeComponent();
            // Starts collapsed, and ChannelBar_VisibleChanged makes the control visible once any
            // channel bar shows.
            this.Visibility = Visibility.Collapsed;
            // The assigner wiring and event subscription run only at runtime, not in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.assignBankControl =
                    new AutoEventAssignerControl(
                        "ChannelGroupAssignBankToScreenControl",
                        AssignerRegularity.AutoUpdateValueAndExternalAssist,
                        0,
                        0);
                Assigner.TheAssigner.AssignByName(
                    this.assignBankControl,
                    "AssignBankToScreen",
                    AssignerRegularity.AutoUpdateConnectionOnly,
                    0,
                    1,
                    AssignerFunctionLocation.AssignerFunctionScreen);
                // Provider creation waits for this event, so it reads Bank and ControlGroupKey at
                // that moment rather than during construction.
                AssistantEventArgs.OnMakeInitialAssignments += this.CreateAssistantProvider;
            }
        }


        #region Dependency Properties

        /// <summary>
        /// Defaults to 1, which SendLayerPosition maps to layer offset 0.
        /// </summary>
        public static readonly DependencyProperty BankProperty = DependencyProperty.Register(
            "Bank",
            typeof(int),
            typeof(FileStack),
            new FrameworkPropertyMetadata(1));

        /// <summary>
        /// The default is a placeholder key used until a real value is set.
        /// </summary>
        public static readonly DependencyProperty ControlGroupKeyProperty = DependencyProperty.Register(
            "ControlGroupKey",
            typeof(string),
            typeof(FileStack),
            new FrameworkPropertyMetadata("#ControlGroupKey#"));

        #endregion

        #region Propertys

        public int Bank
        {
            get
            {
                return (int)this.GetValue(BankProperty);
            }

            set
            {
                this.SetValue(BankProperty, value);
            }
        }

        public string ControlGroupKey
        {
            get
            {
                return (string)this.GetValue(ControlGroupKeyProperty);
            }

            set
            {
                this.SetValue(ControlGroupKeyProperty, value);
            }
        }

        #endregion

        private void CreateAssistantProvider()
        {
            // Unsubscribes first so each control creates its provider once, even if the event
            // fires again.
            AssistantEventArgs.OnMakeInitialAssignments -= this.CreateAssistantProvider;
            new AssistantProvider(this.ControlGroupKey, "OverviewFunctions", this.Bank, false);
        }

        private void ChannelBar_VisibleChanged(object sender, RoutedEventArgs e)
        {
            // The control collapses only when every one of the twelve bars is hidden or collapsed.
            if (this.channelBar1.Visibility == Visibility.Visible || this.channelBar2.Visibility == Visibility.Visible
                || this.channelBar3.Visibility == Visibility.Visible || this.channelBar4.Visibility == Visibility.Visible
                || this.channelBar5.Visibility == Visibility.Visible || this.channelBar6.Visibility == Visibility.Visible
                || this.channelBar7.Visibility == Visibility.Visible || this.channelBar8.Visibility == Visibility.Visible
                || this.channelBar9.Visibility == Visibility.Visible
                || this.channelBar10.Visibility == Visibility.Visible
                || this.channelBar11.Visibility == Visibility.Visible
                || this.channelBar12.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Touch and mouse presses share SendLayerPosition, so both input types move the layer the
        /// same way.
        /// </summary>
        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            this.SendLayerPosition();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SendLayerPosition();
        }

        /// <summary>
        /// When a channel group is touched, move the OverviewNoPadding layer
        /// to the position of its bank
        /// </summary>
        private void SendLayerPosition()
        {
            // Each bank spans 12 positions: Bank 1 gives 0, Bank 3 gives (3 - 1) * 12 = 24.
            this.assignBankControl.Send(new LayerPositionValueEventArgs("OverviewNoPadding", (this.Bank - 1) * 12));
        }
    }
}
