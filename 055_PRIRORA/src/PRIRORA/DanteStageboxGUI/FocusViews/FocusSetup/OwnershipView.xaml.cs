/*
 * Routes the ownership panel's menus: clicking a button toggles its context menu to the left of
 * that button, and menu items, whether clicked or touched, map their CommandParameter to one of
 * three channel operations on the ownership view model. That view model is read from the
 * DataContext as IOwnable whose Ownership is IHasOwnershipChannels; if either cast fails or the
 * sender is not a MenuItem, nothing is sent. The touch path also closes the item's parent menu
 * itself.
 */
namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
    using PRIRORA.WpfCustomControls;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using global::DanteStageboxGUI;

    /// <summary>
    /// Interaction logic for OwnershipView.
    /// </summary>
    public partial class OwnershipView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OwnershipView"/> class.
        /// </summary>
        public OwnershipView()
        {
            this.InitializeComponent();
        }

        private void OpenContextMenuEventHandler(object sender, RoutedEventArgs e)
        {
            // OriginalSource rather than sender is used, so the handler can sit on a container and
            // serve any button inside it; other sources and buttons without a context menu are
            // ignored.
            var button = e.OriginalSource as Button;
            if (button?.ContextMenu == null)
            {
                return;
            }

            button.ContextMenu.Placement = PlacementMode.Left;
            button.ContextMenu.PlacementTarget = button;
            // Toggling means a second click on the same button closes the menu it opened.
            button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen;
        }

        /// <summary>
        /// Handles a click on an ownership channels menu item.
        /// </summary>
        /// <param name="sender">object that called the event</param>
        /// <param name="e">instance containing event data</param>
        private void OwnershipChannelsMenuItemClickEventHandler(object sender, RoutedEventArgs e)
        {
            ExecuteOwnershipChannelsOperation(sender);
        }

        private void OwnershipChannelsMenuItemTouchUpEventHandler(object sender, TouchEventArgs e)
        {
            ExecuteOwnershipChannelsOperation(sender);
            // Parent is a ContextMenu only for top-level items, so a nested item leaves its menu
            // open.
            var menu = (sender as MenuItem)?.Parent as ContextMenu;
            if (menu != null)
            {
                menu.IsOpen = false;
            }
        }

        private void ExecuteOwnershipChannelsOperation(object menuItemSender)
        {
            var menuItem = menuItemSender as MenuItem;
            var viewModel = (this.DataContext as IOwnable)?.Ownership as IHasOwnershipChannels;
            if (menuItem == null || viewModel == null)
            {
                return;
            }

            // CommandParameter must hold a boxed OwnershipChannelsOperation; any other value makes
            // this unboxing cast throw.
            switch ((OwnershipChannelsOperation)menuItem.CommandParameter)
            {
                case OwnershipChannelsOperation.OwnAll:
                    viewModel.OwnAllUnownedChannels.SendPress();
                    break;
                case OwnershipChannelsOperation.TakeAll:
                    viewModel.OwnOrTakeAllChannels.SendPress();
                    break;
                case OwnershipChannelsOperation.ReleaseAll:
                    viewModel.ReleaseAllOwnedChannels.SendPress();
                    break;
                default:
                    throw new System.ArgumentException("Unhandled OwnershipChannelsOperation enum entry.");
            }
        }
    }
}
