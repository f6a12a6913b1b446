/*
 * Offers PhysicalPortMode choices in a button's context menu and sends the chosen one to the
 * MadiOnBlacklightViewModel in DataContext. Pressing the button toggles the menu, which is placed
 * to the button's right. A mouse click on an item always reaches ProcessMenuItem. A touch-up
 * reaches it only when ProcessUtil.ShouldHandleTouchEvents is true, and HoldButton's menu is
 * closed before the mode is applied.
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
    public partial class PhysicalPortModeButton : UserControl
    {
        public PhysicalPortModeButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null unless DataContext is a MadiOnBlacklightViewModel, in which case
        /// SetPhysicalPortMode has no effect.
        /// </summary>
        private MadiOnBlacklightViewModel MadiOnBlacklightViewModel => DataContext as MadiOnBlacklightViewModel;

        private void MenuItemOpenContext(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.ContextMenu != null)
            {
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                button.ContextMenu.PlacementTarget = button;
                // Flipping IsOpen lets the same button both open and dismiss the menu.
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

            // If the sender is not a MenuItem, the null result is dropped by ProcessMenuItem.
            ProcessMenuItem(sender as MenuItem);
        }

        private void MenuItemOnClick(object sender, RoutedEventArgs e)
        {
            ProcessMenuItem(sender as MenuItem);
        }

        private void ProcessMenuItem(MenuItem item)
        {
            if (item != null)
            {
                // The menu item's DataContext must be a boxed PhysicalPortMode, since the cast
                // throws on null or a different type.
                SetPhysicalPortMode((PhysicalPortMode)item.DataContext);
            }
        }

        private void SetPhysicalPortMode(PhysicalPortMode physicalPortMode)
        {
            MadiOnBlacklightViewModel?.SetPhysicalPortMode(physicalPortMode);
        }
    }
}
