/*
 * Publishes a MasterMeterVisible assigner variable that starts as true and afterwards holds the
 * inverse of whether the screen selector menu is expanded. It also reports whether the power
 * button should show, and passes a close request to the solo meters popup.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for MainSideBarMenu.xaml
    /// </summary>
    public partial class MainSideBarMenu
    {
        private readonly AssignerVariable<bool> masterMeterVisible;

        public MainSideBarMenu()
        {
            InitializeComponent();

            // In the designer the variable is never created, so it stays null.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.Init);
                masterMeterVisible.Value = true;
            }
	    }

        public static bool ShowThePowerButton
        {
            get { return ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole; }
        }

        private void ScreenSelectorPanel_MenuExpansionChanged(object sender, RoutedEventArgs e)
        {
            // Expanding the menu hides the master meter, and collapsing it shows the meter again.
            masterMeterVisible.Value = !ScreenSelectorPanel.MenuExpanded;
        }

        public void CloseSoloMenu()
        {
            SoloMeters.CloseSoloMetersPopup();
        }
    }
}
