/*
 * Code-behind for a side bar control: outside the designer it creates the MasterMeterVisible
 * assigner variable and sets it true, then writes the inverse of the screen selector's expanded
 * state into it whenever that state changes. It also passes popup closing on to the solo meters
 * control.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SetupMenu.Controls.Live;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for MainSideBarMenu.xaml
    /// </summary>
    public partial class MainSideBarMenu : UserControl
    {
        private readonly AssignerVariable<bool> m_masterMeterVisible;
        /// <summary>
        /// True on a real console, or when the process is set to pretend it is on one.
        /// </summary>
        public static bool ShowThePowerButton => ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole;
        public MainSideBarMenu()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.Here);
                m_masterMeterVisible.Value = true;
            }            
        }

        private void ScreenSelectorPanel_MenuExpansionChanged(object sender, RoutedEventArgs e)
        {
            // An expanded menu hides the master meter; a collapsed one shows it.
            m_masterMeterVisible.Value = !this.ScreenSelectorPanel.MenuExpanded;
        }

        public void CloseSoloMenu()
        {
            this.TheSoloMetersControl.CloseSoloMetersPopup();
        }

    }
}
