/*
 * Shows a list of controller connections and opens a touch-friendly popup menu beside the list
 * when a row's button is clicked or touched. The button's Tag holds an endpoint string, which is
 * matched against the view model's display list to find the row. The menu is rebuilt from that
 * row's status: aux authorisation entries are added for connected or not-authorised clients, then
 * connection commands for the status. Picking a leaf item sends a controller command for the
 * remembered connection through ConnectivityInput, reports the choice to AuxOptions and closes the
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.Severity;
using PRIRORA.ViewModel.Auxes;
using PRIRORA.ViewModel.Connectivity;
using PRIRORA.WpfCustomControls;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.BrariTor.Views {
    public partial class ControllersListViewDisplay {
        #region private members
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ControllersListViewDisplay", true);

        private readonly ControllersListViewDisplayViewModel _viewModel;
        private readonly TouchContextMenu _optionsMenu;

        /// <summary>
        /// Set while the menu is being filled for a row, and cleared when the menu closes or a
        /// command is sent. SendMenuCommand passes it as the command target, so it stays null if
        /// ConnInfo is not a ClientConnectionData.
        /// </summary>
        private ClientConnectionData _selectedConnection;

        #endregion

        public ControllersListViewDisplay() {
            _viewModel = new ControllersListViewDisplayViewModel();
            AuxOptions = new AuxAuthoriseViewModel();

            // The view model is assigned before InitializeComponent, so XAML bindings find it as
            // soon as they are created.
            DataContext = _viewModel;
            InitializeComponent();

            // StaysOpen false lets a click outside dismiss the menu, and PlaceOptionsMenu
            // positions it when Placement is Custom.
            _optionsMenu = new TouchContextMenu {StaysOpen = false, CustomPopupPlacementCallback = PlaceOptionsMenu};
        }

        #region public members

        public AuxAuthoriseViewModel AuxOptions { get; private set; }
        #endregion

        #region private methods
        private void OpenOptionsMenuPopup(object source) {
            try {
                // Closing first also clears _selectedConnection, so a connection from an earlier
                // row is not kept if no row matches this time.
                if (_optionsMenu.IsOpen)
                    CloseOptionsMenu();

                PopulateOptionsMenu(source as FrameworkElement);

                // The menu is only shown if population produced at least one item.
                if (!_optionsMenu.Items.IsEmpty) {
                    _optionsMenu.PlacementTarget = ControllersListView;
                    _optionsMenu.Placement = PlacementMode.Custom;
                    _optionsMenu.IsOpen = true;
                }
            }
            catch (Exception ex) {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OpenOptionsMenuPopup: error {0}", ex);
            }
        }
        private void PopulateOptionsMenu(FrameworkElement source) {
            if (_viewModel.ControllersDisplayList == null) 
                return;
            _optionsMenu.Items.Clear();
            
            // The cast throws if the Tag is not a string, and a null source throws here; the catch
            // in OpenOptionsMenuPopup logs either case.
            var endpoint = (string) source.Tag;
            var index = _viewModel.ControllersDisplayList.ToList().FindIndex(item => item.Endpoint == endpoint);
            if (index >= 0) {
                var clientConnData = _viewModel.ControllersDisplayList[index];
                if (clientConnData != null) {
                    _selectedConnection = clientConnData.ConnInfo as ClientConnectionData;

                    // PopulateAuxMenu clears the menu and adds its entries first, and the
                    // connection commands are appended after them. For example, a Connected row
                    // gives Accept as Engineer, the aux nodes, then TakeControl and Kick.
                    if (clientConnData.Status == ClientConnectionStatus.Connected || clientConnData.Status == ClientConnectionStatus.NotAuthorised)
                        PopulateAuxMenu();

                    var cmds = GetClientConnectionCommands(clientConnData.Status);
                    foreach (var cmd in cmds) {
                        // Each command becomes a single childless node labelled with its visible
                        // name, so it is built as a leaf that sends the command.
                        var value = new AuxAuthoriseMenuNode(new AuxSelectionMenuItem(cmd.UIVisibleName,
                            AssignerRegularity.ConsoleRegular,
                            0,
                            0,
                            cmd.ClientCommand));

                        AddMenuNode(_optionsMenu.Items, value);
                    }
                }
            }
        }

        private void CloseOptionsMenu() {
            _optionsMenu.IsOpen = false;
            _selectedConnection = null;
        }
        private void ConnListButton_Click(object sender, RoutedEventArgs e) {
            OpenOptionsMenuPopup(sender);
        }
        private void ConnListButton_TouchDown(object sender, TouchEventArgs e) {
            OpenOptionsMenuPopup(sender);
        }
        /// <summary>
        /// Puts the popup's top-left corner at the target's right edge, aligned with its top; a
        /// target 300 wide gives the point (300, 0).
        /// </summary>
        private CustomPopupPlacement[] PlaceOptionsMenu(Size popupSize, Size targetSize, Point offset) {
            var point = new Point(0, 0);
            point.X += targetSize.Width;
            return new[] { new CustomPopupPlacement(point, PopupPrimaryAxis.Horizontal) };
        }

        /// <summary>
        /// ClientReleased gives only ForceReboot; Free, Connected, NotAuthorised and Connecting
        /// give TakeControl and Kick; any other status gives an empty list.
        /// </summary>
        public IEnumerable<ControllerCommandWrapper> GetClientConnectionCommands(ClientConnectionStatus cData) {
            var cmds = new List<ControllerCommandWrapper>();

            switch (cData) {
                case ClientConnectionStatus.ClientReleased:
                    cmds.Add(new ControllerCommandWrapper(ClientConnectionCommand.ForceReboot));
                    break;
                case ClientConnectionStatus.Free:
                case ClientConnectionStatus.Connected:
                case ClientConnectionStatus.NotAuthorised:
                case ClientConnectionStatus.Connecting:
                    cmds.Add(new ControllerCommandWrapper(ClientConnectionCommand.TakeControl));
                    cmds.Add(new ControllerCommandWrapper(ClientConnectionCommand.Kick));
                    break;
            }

            return cmds;
        }

        /// <summary>
        /// Builds the tree recursively, adding each node's children to its menu item before the
        /// item goes into the parent collection.
        /// </summary>
        private void AddMenuNode(ItemCollection items, AuxAuthoriseMenuNode node) {
            var item = CreateMenuItem(node);
            foreach (AuxAuthoriseMenuNode child in node.ReadOnlyChildren) AddMenuNode(item.Items, child);
            items.Add(item);
        }
        private MenuItem CreateMenuItem(AuxAuthoriseMenuNode node) {
            var item = new MenuItem { Header = node.Item.DisplayName, Tag = node.Item};

            // Only leaf items send commands; items with children open their submenu on touch
            // instead.
            if (node.ReadOnlyChildren.Count == 0)
            {
                item.PreviewMouseLeftButtonUp += FunctionTypeItem_MouseLeftButtonUp;
                item.TouchUp += FunctionTypeItem_TouchUp;
            }
            else
            {
                item.TouchUp += parentItem_TouchUp;
            }

            item.IsEnabled = true;
            return item;
        }

        private void PopulateAuxMenu() {
            var displayList = AuxOptions;
            if (displayList == null) {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                    "Repopulating function list context menu, but no data is available.");
                return;
            }

            _optionsMenu.Items.Clear();

            var value = new AuxAuthoriseMenuNode(new AuxSelectionMenuItem("Accept as Engineer",
                AssignerRegularity.ConsoleRegular,
                0,
                0,
                ClientConnectionCommand.EngineerControl));

            AddMenuNode(_optionsMenu.Items, value);

            // The nodes come from a static list on AuxAuthoriseViewModel; if it is null, only the
            // Engineer entry is added.
            var auxAuthoriseMenuNodes = AuxAuthoriseViewModel.AuxSelectorDisplayList;
            if (auxAuthoriseMenuNodes != null) {
                foreach (var node in auxAuthoriseMenuNodes)
                    AddMenuNode(_optionsMenu.Items, node);
            }
        }
        private void parentItem_TouchUp(object sender, TouchEventArgs e) {
            var item = (MenuItem)sender;
            item.IsSubmenuOpen = true;
        }

        private void FunctionTypeItem_TouchUp(object sender, TouchEventArgs e) {
            // The touch event is marked handled, while the mouse handler below leaves its event
            // unhandled.
            e.Handled = true;
            SendMenuCommand(sender as MenuItem);
        }

        private void FunctionTypeItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            SendMenuCommand(sender as MenuItem);
        }

        private void SendMenuCommand(MenuItem menuItem) {
            if (menuItem == null)
                return;

            // CreateMenuItem stores the node's AuxSelectionMenuItem in the Tag, so this cast
            // matches every item built here.
            var value = (AuxSelectionMenuItem)menuItem.Tag;
            ConnectivityInput.Send(new ControllerCommandValueArgs(_selectedConnection, value.Regularity, value.Regular, value.Command));

            AuxOptions.NewAuxSelected(new RegularAndRegularity(value.Regularity, value.Regular));

            // Same closing steps as CloseOptionsMenu: hide the popup and forget the connection.
            _optionsMenu.IsOpen = false;
            _selectedConnection = null;
        }
 
        #endregion
    }
    
}
