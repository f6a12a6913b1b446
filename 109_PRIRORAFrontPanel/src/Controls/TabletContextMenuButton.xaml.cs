/*
 * Builds and toggles a touch-friendly context menu for a tablet connection. A click acts only when
 * the DataContext is a TabletConnectionViewModel. Each opening rebuilds the items in a fixed
 * order: an engineer-accept entry, then the aux selector tree, then commands that depend on the
 * connection status. Leaf items pass the chosen AuxSelectionMenuItem to the view model through
 * NewOptionSelected and close the menu, while parent items only expand their submenu on touch.
 */
#region

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.ViewModel.Auxes;
using PRIRORA.ViewModel.Connectivity;
using PRIRORA.WpfCustomControls;

#endregion

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    ///     Interaction logic for TabletContextMenuButton.xaml
    /// </summary>
    public partial class TabletContextMenuButton
    {
        #region Constructor

        public TabletContextMenuButton()
        {
            InitializeComponent();
            Click += OnClick;
        }

        private void OnClick(object sender, RoutedEventArgs arg)
        {
            // only the tablets get the auth menu

            if (!(DataContext is TabletConnectionViewModel))
                return;

            // The menu is created on the first qualifying click and reused afterwards; with
            // StaysOpen false, a click outside it dismisses it.
            if (ContextMenu == null)
                ContextMenu = new TouchContextMenu
                              {
                                  StaysOpen = false,
                                  CustomPopupPlacementCallback = GetPopupPlacement
                              };

            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Right;

            // A click while the menu is showing closes it instead of rebuilding it.
            if (!ContextMenu.IsOpen)
                OpenOptionsMenuPopup();
            else
                CloseOptionsMenuPopup();
        }

        private void OpenOptionsMenuPopup()
        {
            if (ContextMenu.IsOpen)
                CloseOptionsMenuPopup();

            // The items are rebuilt on every opening, so status changes since the last click are
            // picked up.
            MakeConnectionOptions();

            if (!ContextMenu.Items.IsEmpty)
            {
                ContextMenu.Placement = PlacementMode.Right;
                ContextMenu.IsOpen = true;
            }
        }

        private void CloseOptionsMenuPopup()
        {
            ContextMenu.IsOpen = false;
        }

        private void MakeConnectionOptions()
        {
            ContextMenu.Items.Clear();

            RepopulateFunctionListContextMenu();

            var dc = DataContext as TabletConnectionViewModel;

            if (dc != null)
            {
                // Appends one entry per command from GetClientConnectionCommands after the aux
                // entries; for example, an Inactive status adds a single Invite entry at the end.
                foreach (var commandWrapper in GetClientConnectionCommands(dc.Status))
                {
                    // The command rides inside the AuxSelectionMenuItem, so it flows through
                    // AddChild like the aux entries and reaches NewOptionSelected through the
                    // MenuItem's Tag.
                    var menuItem = new AuxAuthoriseMenuNode(
                        new AuxSelectionMenuItem(
                            commandWrapper.UIVisibleName,
                            AssignerRegularity.NotProAudio,
                            0,
                            0,
                            commandWrapper.ClientCommand));

                    AddChild(ContextMenu.Items, menuItem);
                }
            }
        }

        private void RepopulateFunctionListContextMenu()
        {
            ContextMenu.Items.Clear();

            var engModeMenuItem = new AuxAuthoriseMenuNode(
                new AuxSelectionMenuItem(
                    "Accept as Engineer",
                    AssignerRegularity.NotProAudio,
                    0,
                    0,
                    TabletConnectionCommand.AllowAsEngineer));

            AddChild(ContextMenu.Items, engModeMenuItem);

            // The list is read from AuxAuthoriseViewModel on each opening, so the menu shows its
            // current contents; when it is null, only the engineer entry remains.
            var displayList = AuxAuthoriseViewModel.AuxSelectorDisplayList;

            if (displayList == null)
                return;

            foreach (var item in displayList)
                AddChild(ContextMenu.Items, item);
        }

        /// <summary>
        /// Recursively mirrors the node tree. Each node's children are built into its MenuItem's
        /// Items before that item is added, so nodes nest as submenus to any depth.
        /// </summary>
        private void AddChild(ItemCollection items, AuxAuthoriseMenuNode node)
        {
            var childItem = MakeMenuItem(node);

            foreach (var child in node.ReadOnlyChildren)
                AddChild(childItem.Items, child);

            items.Add(childItem);
        }

        private MenuItem MakeMenuItem(AuxAuthoriseMenuNode function)
        {
            var childItem = new MenuItem
                            {
                                Header = function.Item.DisplayName,
                                Tag = function.Item
                            };

            // Only leaves get selection handlers. A node with children gets just the touch handler
            // that opens its submenu, so choosing it never calls NewOptionSelected.
            if (function.ReadOnlyChildren.Count == 0)
            {
                childItem.PreviewMouseLeftButtonUp += FunctionTypeItem_MouseLeftButtonUp;
                childItem.TouchUp += FunctionTypeItem_TouchUp;
            }
            else
            {
                childItem.TouchUp += parentItem_TouchUp;
            }
            childItem.IsEnabled = true;

            return childItem;
        }

        /// <summary>
        /// Supplies one candidate placement at the given offset along the horizontal axis; the
        /// popup and target sizes do not affect the result.
        /// </summary>
        private CustomPopupPlacement[] GetPopupPlacement(Size popupsize, Size targetsize, Point offset)
        {
            var p = new CustomPopupPlacement[1];

            p[0] = new CustomPopupPlacement(offset, PopupPrimaryAxis.Horizontal);
            return p;
        }

        /// <summary>
        /// Returns one Invite command for the Inactive, Pending, AwaitingAcceptEngMode and
        /// Controlling statuses, and an empty list for any other status.
        /// </summary>
        public IEnumerable<ControllerCommandWrapper> GetClientConnectionCommands(
            TabletConnectionStatus cData)
        {
            var commands = new List<ControllerCommandWrapper>();

            switch (cData)
            {
                case TabletConnectionStatus.Inactive:
                case TabletConnectionStatus.Pending:
                case TabletConnectionStatus.AwaitingAcceptEngMode:
                case TabletConnectionStatus.Controlling:
                    commands.Add(new ControllerCommandWrapper(TabletConnectionCommand.Invite));
                    break;
            }
            return commands;
        }

        #endregion Constructor

        #region Event Handlers

        private void parentItem_TouchUp(object sender, TouchEventArgs e)
        {
            var item = (MenuItem)sender;
            item.IsSubmenuOpen = true;
        }

        private void FunctionTypeItem_TouchUp(object sender, TouchEventArgs e)
        {
            // Marking the touch as handled stops it from bubbling further once a selection is
            // made.
            e.Handled = true;
            HandleMenuSelection(sender as MenuItem);
        }

        private void FunctionTypeItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandleMenuSelection(sender as MenuItem);
        }

        #endregion Event Handlers

        /// <summary>
        /// A null item, or a DataContext that is not a TabletConnectionViewModel, ends the
        /// selection and leaves the menu open. The Tag holds the node's Item set in MakeMenuItem
        /// and is cast to AuxSelectionMenuItem.
        /// </summary>
        private void HandleMenuSelection(MenuItem item)
        {
            if (item == null)
                return;

            var dataContext = DataContext as TabletConnectionViewModel;

            if (dataContext == null)
                return;

            dataContext.NewOptionSelected((AuxSelectionMenuItem)item.Tag);
            ContextMenu.IsOpen = false;
        }
    }
}
