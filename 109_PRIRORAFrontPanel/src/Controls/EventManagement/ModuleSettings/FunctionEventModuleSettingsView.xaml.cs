/*
 * Drives a settings panel where the user picks a function from a nested, touch-aware context menu
 * and edits a regular value in a text box, and every change is forwarded to an
 * IFunctionEventModuleSettings data context. On load or data-context change the view subscribes to
 * that context's PropertyChanged and to the shared PathNumMapViewer MapChanged event. It drops
 * both on unload or before subscribing again. Menus the view opens are pushed onto a stack so one
 * CloseContextMenus call dismisses the whole chain. Text box contents are converted between
 * display numbers and regular values through PathNumMapViewer, and a flag stops the view's own
 * writes from being sent back as edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GUIUtils.Validation;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Events;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings
{
    /// <summary>
    ///     Interaction logic for FunctionEventModuleSettingsView.xaml
    /// </summary>
    public partial class FunctionEventModuleSettingsView
    {
        /// <summary>
        /// Style given to each submenu created in MenuItem_Click; it stays null in design mode
        /// because the resource lookup is skipped there.
        /// </summary>
        private readonly Style m_menuStyle;
        /// <summary>
        /// Holds every menu opened through OpenContextMenu, top menu first; entries are not removed
        /// when a menu closes by itself, so a popped menu may already be closed.
        /// </summary>
        private readonly Stack<ContextMenu> m_contextMenus = new Stack<ContextMenu>();

        /// <summary>
        /// The data context whose events are currently hooked; null means nothing is subscribed,
        /// and SubscribeToDataContextIfNotSubscribed relies on that to avoid attaching the handlers
        /// twice.
        /// </summary>
        private IFunctionEventModuleSettings m_subscribedDataContext;
        /// <summary>
        /// True only while RefreshRegularFromDataContext writes RegularTextBox.Text, so the
        /// TextChanged raised by that write is not treated as user input.
        /// </summary>
        private bool m_textBoxInputIgnore;

        public FunctionEventModuleSettingsView()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_menuStyle = FindResource("SelectionFunctionMenuStyle") as Style;
            }
        }

        public static readonly DependencyProperty IgnoreRegularLabelProperty =
            DependencyProperty.Register(
                "IgnoreRegularLabel",
                typeof(string),
                typeof(FunctionEventModuleSettingsView),
                new PropertyMetadata("Ignore Regular"));

        public string IgnoreRegularLabel
        {
            get { return (string) GetValue(IgnoreRegularLabelProperty); }
            set { SetValue(IgnoreRegularLabelProperty, value); }
        }

        /// <summary>
        /// For menus opened from MenuButton_Click or MenuItem_Click, the placement target's own
        /// ContextMenu is the menu that just closed. DestroyContextMenu asserts that the target has
        /// one.
        /// </summary>
        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            if (((sender as ContextMenu)?.PlacementTarget as FrameworkElement) is FrameworkElement frameworkElement)
            {
                DestroyContextMenu(frameworkElement);
            }
        }

        /// <summary>
        /// The menu is recorded on the stack before it is opened, so CloseContextMenus can reach it
        /// later.
        /// </summary>
        private void OpenContextMenu(ContextMenu menu, UIElement placementTarget)
        {
            menu.PlacementTarget = placementTarget;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            m_contextMenus.Push(menu);
            menu.IsOpen = true;
        }

        /// <summary>
        /// Pops until the stack is empty, newest menu first, so submenus close before the menus
        /// they came from; null entries are skipped.
        /// </summary>
        private void CloseContextMenus()
        {
            while (m_contextMenus.Count > 0)
            {
                ContextMenu menu = m_contextMenus.Pop();

                if (menu != null)
                {
                    menu.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the top-level items from the view model each time the button opens the menu.
        /// With no subscribed data context it returns early and the previous items stay in place.
        /// Both DataContext and ItemsSource get the list, and MenuButton_Click later reads
        /// DataContext back to mark the current selection.
        /// </summary>
        private void PopulateContextMenu(FrameworkElement menuButton)
        {
            IFunctionEventModuleSettings vm = m_subscribedDataContext;

            if (vm == null)
            {
                return;
            }

            IEnumerable<MenuListNode> viewModels = vm.AssembleFunctionsMenu();

            if (menuButton.ContextMenu is TouchContextMenu contextMenu)
            {
                contextMenu.DataContext = viewModels;
                contextMenu.ItemsSource = viewModels;
            }
        }

        /// <summary>
        /// Builds a MenuItem tree that mirrors the node tree, depth first; for example, a node with
        /// two leaf children becomes one item holding two child items, each wired with the handlers
        /// from MakeMenuItem.
        /// </summary>
        private MenuItem AddChild(MenuListNode node)
        {
            MenuItem menuItem = MakeMenuItem(node);

            foreach (MenuListNode child in node.ReadOnlyChildren)
            {
                MenuItem childMenuItem = AddChild(child);
                menuItem.Items.Add(childMenuItem);
            }

            return menuItem;
        }

        private MenuItem MakeMenuItem(MenuListNode node)
        {
            FunctionMenuListNode functionNode = node as FunctionMenuListNode;
            // Function nodes show their item's DisplayName and other nodes show DisplayString; Tag
            // keeps the node so the handlers can find it again.
            MenuItem menuItem = new MenuItem
            {
                Header = functionNode != null ? functionNode.Item.DisplayName : node.DisplayString,
                Tag = node
            };

            menuItem.PreviewMouseLeftButtonUp += FunctionTypeItem_MouseLeftButtonUp;
            menuItem.TouchUp += FunctionTypeItem_TouchUp;

            menuItem.IsEnabled = true;

            return menuItem;
        }

        /// <summary>
        /// Detaches the handlers MakeMenuItem attached, deepest items first, then clears; every
        /// entry is cast to MenuItem, so the collection must hold only MenuItem objects.
        /// </summary>
        private void RemoveChildren(ItemsControl item)
        {
            foreach (MenuItem childNode in item.Items)
            {
                RemoveChildren(childNode);
                childNode.PreviewMouseLeftButtonUp -= FunctionTypeItem_MouseLeftButtonUp;
                childNode.TouchUp -= FunctionTypeItem_TouchUp;
            }

            item.Items.Clear();
        }

        private void FunctionTypeItem_TouchUp(object sender, TouchEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                if ((menuItem.Tag as MenuListNode) is MenuListNode menuListNode)
                {
                    // A leaf touch selects the node, while touching a node with children only
                    // opens its submenu.
                    if (menuListNode.ReadOnlyChildren.Count == 0)
                    {
                        HandleMenuSelection(sender as MenuItem);
                    }
                    else
                    {
                        menuItem.IsSubmenuOpen = true;
                    }
                }
            }
        }

        private void FunctionTypeItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                if ((menuItem.Tag as MenuListNode) is MenuListNode menuListNode)
                {
                    // Unlike the touch handler, a branch node gets no explicit submenu opening
                    // here.
                    if (menuListNode.ReadOnlyChildren.Count == 0)
                    {
                        HandleMenuSelection(sender as MenuItem);
                    }
                }
            }
        }

        private void HandleMenuSelection(MenuItem item)
        {
            if (item == null)
            {
                return;
            }

            // A Tag that is not a FunctionMenuListNode reaches SendNewSettingsFromMenuNode as
            // null.
            m_subscribedDataContext?
                .SendNewSettingsFromMenuNode(item.Tag as FunctionMenuListNode);
        }

        private void DestroyContextMenu(FrameworkElement menuButton)
        {
            PriroraAssert.Assert(menuButton != null);
            PriroraAssert.Assert(menuButton.ContextMenu != null);
            menuButton.ContextMenu.IsOpen = false;
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (!((sender as PriroraButton)?.ContextMenu is TouchContextMenu contextMenu))
            {
                return;
            }

            // A click on the button while its menu is open works as a toggle and closes the whole
            // chain.
            if (contextMenu.IsOpen)
            {
                CloseContextMenus();
                DestroyContextMenu(sender as PriroraButton);
                return;
            }

            // Menus left over from a session dismissed without picking a leaf are released here.
            CloseContextMenus();
            PopulateContextMenu(sender as PriroraButton);

            PriroraAssert.Assert((sender as PriroraButton)?.ContextMenu != null);

            var dataContext = (DataContext as IFunctionEventModuleSettings);
            // This is whatever list PopulateContextMenu last stored, which can be an older list if
            // population returned early.
            var menuItemViewModels = (sender as PriroraButton)?.ContextMenu.DataContext as IEnumerable<MenuListNode>;

            // Queued with BeginInvoke so it runs after this handler finishes and the menu is open.
            // Selections are cleared on every top-level node, but the search stops at the first
            // match: with three nodes and the function under the second, FindAndSelectFunction
            // runs on the first two only.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (menuItemViewModels != null && dataContext != null)
                {
                    bool foundFunction = false;
                    foreach (var item in menuItemViewModels)
                    {
                        item.RemoveSelections();

                        if (!foundFunction)
                        {
                            // dataContext is read from DataContext when the click is handled and
                            // was checked for null above.
                            foundFunction |= item.FindAndSelectFunction(dataContext.FunctionId);
                        }
                    }
                }
            }));

            OpenContextMenu(((FrameworkElement)sender).ContextMenu, (FrameworkElement)sender);
        }

        private void MenuItem_Click(object sender)
        {
            if (!(sender is MenuItem { DataContext: MenuListNode menuListNode } menuItem))
            {
                return;
            }

            // Each click on a branch replaces the item's ContextMenu with a new one that shows the
            // node's children and uses m_menuStyle. StaysOpen is set to false only after the menu
            // has been opened.
            if (menuListNode.HasSubMenu)
            {
                menuItem.StaysOpenOnClick = true;
                menuItem.ContextMenu = new TouchContextMenu();
                ContextMenu contextMenu = menuItem.ContextMenu;

                contextMenu.Style = m_menuStyle;
                contextMenu.DataContext = menuListNode.ReadOnlyChildren;

                OpenContextMenu(contextMenu, menuItem);
                menuItem.IsSubmenuOpen = true;
                contextMenu.StaysOpen = false;
            }
            else
            {
                // A leaf sends its node to the data context, marks the node selected, then closes
                // every tracked menu; nothing happens if DataContext is not the settings
                // interface.
                if (DataContext is IFunctionEventModuleSettings dataContext)
                {
                    dataContext.SendNewSettingsFromMenuNode(menuListNode as FunctionMenuListNode);
                    menuListNode.IsSelected = true;
                    CloseContextMenus();
                }
            }
        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem_Click(sender);
        }

        private void MenuItem_OnTouchUp(object sender, RoutedEventArgs e)
        {
            // Touch-up is forwarded only when ProcessUtil.ShouldHandleTouchEvents is true;
            // otherwise only the Click path acts.
            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            MenuItem_Click(sender);
        }

        private void IgnoreRegularButton_OnClick(object sender, RoutedEventArgs e)
        {
            m_subscribedDataContext?.SendNewSettingsFromTogglingIgnoreRegular();
        }

        private void SubscribeToDataContextIfNotSubscribed()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Only one data context is attached at a time. To switch contexts,
            // UnsubscribeFromDataContextEvents must run first, and OnDataContextChanged does that.
            // The text box is refreshed as soon as the subscription is made.
            if (DataContext is IFunctionEventModuleSettings dataContext
                && m_subscribedDataContext == null)
            {
                dataContext.PropertyChanged += DataContext_OnPropertyChanged;
                PathNumMapViewer.TheViewer.MapChanged += OnPathNumMapChanged;

                m_subscribedDataContext = dataContext;

                RefreshRegularFromDataContext(dataContext.FunctionId);
            }
        }

        private void UnsubscribeFromDataContextEvents()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // MapChanged is detached outside the null check, so it runs even when nothing was
            // subscribed.
            PathNumMapViewer.TheViewer.MapChanged -= OnPathNumMapChanged;

            if (m_subscribedDataContext != null)
            {
                m_subscribedDataContext.PropertyChanged -= DataContext_OnPropertyChanged;
                m_subscribedDataContext = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first clears m_subscribedDataContext, which lets the subscribe guard
            // accept the new context.
            UnsubscribeFromDataContextEvents();
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromDataContextEvents();
        }

        private void DataContext_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only FunctionId changes refresh the text box.
            if (propertyChangedEventArgs.PropertyName.Equals(nameof(IFunctionEventModuleSettings.FunctionId)))
            {
                RefreshRegularFromDataContext(m_subscribedDataContext?.FunctionId);
            }
        }

        private void OnPathNumMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Dispatcher.Invoke runs the check on the UI thread and blocks the caller until it
            // finishes. The box is refreshed only when the changed map's regularity matches the
            // current function's.
            Dispatcher.Invoke(() =>
            {
                IFunctionEventModuleSettings dataContext = m_subscribedDataContext;

                if (dataContext == null)
                {
                    return;
                }

                if (dataContext.FunctionId.Regularity == e.Regularity)
                {
                    RefreshRegularFromDataContext(dataContext.FunctionId);
                }
            });
        }

        private void RegularTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_textBoxInputIgnore)
            {
                return;
            }

            IFunctionEventModuleSettings dataContext = m_subscribedDataContext;

            // Text that is not an integer becomes -1. Non-integer or negative input sends nothing
            // and leaves the typed text as it is; for example, "abc" is ignored.
            int displayNumber = (sender as PriroraTextBox) != null && Int32.TryParse((sender as PriroraTextBox).Text, out int parsedNumber) ? parsedNumber : -1;

            if (dataContext != null && displayNumber >= 0)
            {
                // Converts the typed display number into a regular for the function's regularity.
                // If no regular matches, the box is reset to the data context's current value
                // instead of sending anything.
                int? newRegularNullable = PathNumMapViewer.TheViewer.GetRegular(dataContext.FunctionId.Regularity, displayNumber);

                if (newRegularNullable != null)
                {
                    int newRegular = newRegularNullable.Value;
                    dataContext.SendNewSettingsFromNewRegular(newRegular);
                }
                else
                {
                    RefreshRegularFromDataContext(dataContext.FunctionId);
                }
            }
        }

        /// <summary>
        /// A null functionId leaves the box unchanged. The validation rule's regularity is updated
        /// before the text is written, so validation uses the new function's regularity. A display
        /// number of -1 from PathNumMapViewer is shown as "-".
        /// </summary>
        public void RefreshRegularFromDataContext(NetworkFunctionId functionId)
        {
            if (functionId != null)
            {
                m_textBoxInputIgnore = true;

                RegularValidationRule.Regularity = functionId.Regularity;

                int regular = PathNumMapViewer.TheViewer.GetDisplayNumber(functionId.Regularity, functionId.Regular);

                RegularTextBox.Text = regular == -1 ? "-" : regular.ToString();

                m_textBoxInputIgnore = false;
            }
        }
    }
}
