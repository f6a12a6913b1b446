/*
 * Lets the user pick a BlacklightPortMode from a button's context menu and passes it to the
 * MadiOnBlacklightViewModel found in DataContext. Pressing the button opens or closes the menu to
 * the button's right. An item can be chosen by mouse click or by touch-up. The touch path runs
 * only when ProcessUtil.ShouldHandleTouchEvents is true, and it closes HoldButton's menu first.
 * Both paths end in ProcessMenuItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.TempestUtils;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class BlacklightPortModeButton : UserControl
    {
        public BlacklightPortModeButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is unset or of another type, and SetRequestedMode then does
        /// nothing.
        /// </summary>
        private MadiOnBlacklightViewModel MadiOnBlacklightViewModel => DataContext as MadiOnBlacklightViewModel;

        private void MenuItemOpenContext(object sender, RoutedEventArgs e)
        {            
            if (sender is Button button && button.ContextMenu != null)
            {
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                button.ContextMenu.PlacementTarget = button;
                // This toggles the menu, so a second press on the button closes a menu that is
                // already open.
                button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
            }
        }            

        private void MenuItemOnTouchUp(object sender, InputEventArgs e)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            //close the context menu
            HoldButton.ContextMenu?.SetValue(System.Windows.Controls.ContextMenu.IsOpenProperty, false);

            // A sender that is not a MenuItem becomes null here and is ignored.
            ProcessMenuItem(sender as MenuItem);
        }

        private void MenuItemOnClick(object sender, RoutedEventArgs e)
        {
            ProcessMenuItem(sender as MenuItem);
        }

        private void ProcessMenuItem(MenuItem item)
        {                     
            if(item != null)
            {
                // Each menu item's DataContext must hold a BlacklightPortMode, because the
                // unboxing cast throws for null or any other type.
                SetRequestedMode((BlacklightPortMode)item.DataContext);
            }
        }       

        private void SetRequestedMode(BlacklightPortMode requestedMode)
        {
            MadiOnBlacklightViewModel?.SetRequestedMode(requestedMode);
        }    
    }
}
