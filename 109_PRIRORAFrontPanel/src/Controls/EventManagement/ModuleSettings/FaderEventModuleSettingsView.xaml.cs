/*
 * Code-behind for a settings view where the user picks a function from a nested touch menu or
 * types a display number, and each choice is forwarded to the IFaderEventModuleSettings view model
 * held in DataContext. Clicking the menu button fills the root TouchContextMenu from
 * AssembleFunctionsMenu, opens it to the right, and queues a dispatcher pass that clears old
 * selections and selects the first node whose regularity and regular match the view model. Menus
 * opened through OpenContextMenu are pushed on a stack so that choosing a leaf can close them all
 * at once. The text box converts display numbers to regulars through PathNumMapViewer, and
 * RefreshRegularFromDataContext writes values back with a flag set so its own write is not sent
 * back as user input.
 */
using PRIRORA.GUIUtils.Validation;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Events.CommonSettings;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.WpfCustomControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings
{
    public partial class FaderEventModuleSettingsView
    {
        /// <summary>
        /// Bindable text for the ignore-regular control, defaulting to "Ignore Regular" when
        /// nothing is set.
        /// </summary>
        public static readonly DependencyProperty IgnoreRegularLabelProperty =
            DependencyProperty.Register(
                nameof(IgnoreRegularLabel),
                typeof(string),
                typeof(FaderEventModuleSettingsView),
                new PropertyMetadata("Ignore Regular"));

        public string IgnoreRegularLabel
        {
            get => (string)GetValue(IgnoreRegularLabelProperty);
            set => SetValue(IgnoreRegularLabelProperty, value);
        }

        /// <summary>
        /// Menus opened through OpenContextMenu, newest on top; entries are removed only by
        /// CloseContextMenus, not when a single menu closes.
        /// </summary>
        private readonly Stack<ContextMenu> m_contextMenus = new Stack<ContextMenu>();

        public FaderEventModuleSettingsView()
        {
            InitializeComponent();

            // In the designer the constructor stops before FindResource, so m_menuStyle stays null
            // there; at run time FindResource throws if the style key cannot be found.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            m_menuStyle = FindResource("SelectionFunctionMenuStyle") as Style;
        }



        /// <summary>
        /// The flag brackets the write to RegularTextBox.Text so RegularTextBox_OnTextChanged
        /// ignores it. The validation rule is given the current regularity so later input is
        /// checked against it. A display number of -1 is shown as "-", while for example 7 is shown
        /// as "7".
        /// </summary>
        public void RefreshRegularFromDataContext(AssignerRegularity regularity, int regular)
        {
            m_regularTextBoxInputIgnore = true;

            RegularValidationRule.Regularity = regularity;
            int regularDisplayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
            RegularTextBox.Text = (regularDisplayNumber != -1) ? regularDisplayNumber.ToString() : "-";

            m_regularTextBoxInputIgnore = false;
        }

        #region Dropdown Menu Logic

        /// <summary>
        /// PlacementTarget is the button the menu was opened from, so closing the menu also closes
        /// that button's own ContextMenu.
        /// </summary>
        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            var menuButton = (sender as ContextMenu)?.PlacementTarget as FrameworkElement;
            if (menuButton != null)
            {
                DestroyContextMenu(menuButton);
            }
        }

        /// <summary>
        /// Placement is set before IsOpen so the menu opens beside its target, and it is pushed so
        /// CloseContextMenus can find it later.
        /// </summary>
        private void OpenContextMenu(ContextMenu menu, UIElement placementTarget)
        {
            menu.PlacementTarget = placementTarget;
            menu.Placement = PlacementMode.Right;
            m_contextMenus.Push(menu);

            menu.IsOpen = true;
        }

        /// <summary>
        /// Pops until empty, closing the most recently opened menu first; null entries are skipped.
        /// </summary>
        private void CloseContextMenus()
        {
            while (m_contextMenus.Count > 0)
            {
                ContextMenu menu = m_contextMenus.Pop();

                if (menu is not null)
                {
                    menu.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// The menu only contains the outer most ContextMenu.  Need to populate items.
        /// </summary>
        private void PopulateContextMenu(FrameworkElement menuButton)
        {
            // Without a matching view model the root menu keeps whatever items it already had.
            IFaderEventModuleSettings settings = DataContext as IFaderEventModuleSettings;
            if (settings is null) { return; }

            IEnumerable<MenuListNode> fnMenuItems = settings.AssembleFunctionsMenu();
            var rootMenu = menuButton.ContextMenu as TouchContextMenu;
            if (rootMenu is not null)
            {
                // Both are set because MenuButton_Click reads the item list back from DataContext
                // after populating.
                rootMenu.DataContext = fnMenuItems;
                rootMenu.ItemsSource = fnMenuItems;
            }        
        }

        /// <summary>
        /// Builds a MenuItem tree depth-first, one item per node, with children added in the order
        /// of ReadOnlyChildren.
        /// </summary>
        private MenuItem AddChild(MenuListNode node)
        {
            MenuItem treeItem = MakeMenuItem(node);
            foreach (MenuListNode child in node.ReadOnlyChildren)
            {
                MenuItem childItem = AddChild(child);
                treeItem.Items.Add(childItem);
            }
            return treeItem;
        }

        private MenuItem MakeMenuItem(MenuListNode node)
        {
            FunctionMenuListNode functionNode = node as FunctionMenuListNode;

            // Function nodes show the function's DisplayName and others their DisplayString; Tag
            // keeps the node for the click and touch handlers.
            var item = new MenuItem()
            {
                Header = functionNode != null ? functionNode.Item.DisplayName : node.DisplayString,
                Tag = node
            };

            //Since this menu can have sub menus, the we only need to handle the lowest sub menu item
            item.PreviewMouseLeftButtonUp += FunctionTypeItem_MouseLeftButtonUp;
            item.TouchUp += FunctionTypeItem_TouchUp;
            item.IsEnabled = true;
            
            return item;
        }

        /// <summary>
        /// Detaches, deepest level first, the handlers MakeMenuItem attached, then clears the
        /// items; every entry must be a MenuItem because the foreach casts each one.
        /// </summary>
        private void RemoveChildren(ItemsControl item)
        {
            foreach (MenuItem subMenu in item.Items)
            {
                RemoveChildren(subMenu);
                subMenu.PreviewMouseLeftButtonUp -= FunctionTypeItem_MouseLeftButtonUp;
                subMenu.TouchUp -= FunctionTypeItem_TouchUp;
            }
            item.Items.Clear();
        }

        private void FunctionTypeItem_TouchUp(object sender, TouchEventArgs e)
        {
            var item = sender as MenuItem;
            if (item is null) { return; }

            var menuNode = item.Tag as MenuListNode;
            if (menuNode is null) { return; }

            // A node with no children is a final choice; touching a parent node opens its submenu
            // instead.
            if (menuNode.ReadOnlyChildren.Count == 0)
            {
                HandleMenuSelection(sender as MenuItem);
            }
            else
            {
                item.IsSubmenuOpen = true;
            }
        }

        private void FunctionTypeItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = sender as MenuItem;
            if (item is null) { return; }

            var menuNode = item.Tag as MenuListNode;
            if (menuNode is null) { return; }

            // The mouse handler acts only on leaf nodes and does nothing for parents.
            if (menuNode.ReadOnlyChildren.Count == 0)
            {
                HandleMenuSelection(sender as MenuItem);               
            }
        }

        /// <summary>
        /// Tag is cast to FunctionMenuListNode, so a leaf that is not a function node passes null
        /// to SendNewSettingsFromMenuNode.
        /// </summary>
        private void HandleMenuSelection(MenuItem? item)
        {
            if (item is null) { return; }

            (DataContext as IFaderEventModuleSettings)?.SendNewSettingsFromMenuNode(item.Tag as FunctionMenuListNode);
        }

        private void DestroyContextMenu(FrameworkElement menuButton)
        {
            PriroraAssert.Assert(menuButton != null);
            PriroraAssert.Assert(menuButton.ContextMenu != null);

            menuButton.ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// The button works as a toggle: an open menu is closed, otherwise it is refilled and
        /// opened.
        /// </summary>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            var priroraButton = sender as PriroraButton;

            if (priroraButton?.ContextMenu is not TouchContextMenu menu)
            {
                return;
            }

            if (menu.IsOpen)
            {
                DestroyContextMenu(priroraButton);
                return;
            }

            PopulateContextMenu(priroraButton);
         
            PriroraAssert.Assert(priroraButton.ContextMenu is not null);

            // Both values are captured at click time, so the queued pass uses the view model and
            // item list of this click.
            IFaderEventModuleSettings? dataContext = DataContext as IFaderEventModuleSettings;
            IEnumerable<MenuListNode> menuItemViewModels = priroraButton.ContextMenu.DataContext as IEnumerable<MenuListNode>;

            // BeginInvoke runs this pass after the handler returns, so after OpenContextMenu has
            // opened the menu. RemoveSelections runs on every top-level node, but searching stops
            // once found is true. With three roots and a match under the second, all three are
            // cleared but only the first two are searched.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (menuItemViewModels != null && dataContext != null)
                {
                    bool found = false;
                    foreach (MenuListNode menuItemViewModel in menuItemViewModels)
                    {
                        menuItemViewModel.RemoveSelections();
                        if (!found)
                        {
                            found = menuItemViewModel.FindAndSelectMenuItem((listNode) =>
                            {
                                if (listNode is FunctionMenuListNode functionNode)
                                {
                                    NetworkFunctionId functionId = functionNode.Item.GetFunctionId();

                                    // A function matches when its regularity and regular both
                                    // equal the view model's current values. dataContext was
                                    // checked for null above.
                                    if (functionId.Regularity == dataContext.Regularity && functionId.Regular == dataContext.Regular)
                                    {
                                        return true;
                                    }
                                }

                                return false;
                            });
                        }
                    }
                }
            }));

            OpenContextMenu(priroraButton.ContextMenu, priroraButton);
        }

        /// <summary>
        /// Menu items here get their node through DataContext, not Tag. A node with a submenu gets
        /// a fresh TouchContextMenu each time, filled with its children and opened to its right. A
        /// leaf sends its settings, is marked selected, and closes every stacked menu.
        /// </summary>
        private void MenuItem_Click(object sender)
        {
            if (sender is not MenuItem item)
            {
                return;
            }

            var menuListNode = item.DataContext as MenuListNode;
            var functionMenuListNode = item.DataContext as FunctionMenuListNode;
            
            if (menuListNode is null)
            {
                return;
            }

            // If it has a sub menu, build it out
            if (menuListNode.HasSubMenu)
            {
                // StaysOpenOnClick keeps the parent item from closing while its submenu is being
                // opened.
                item.StaysOpenOnClick = true;
                item.ContextMenu = new TouchContextMenu();
                ContextMenu menu = item.ContextMenu;
                menu.Style = m_menuStyle;
                menu.DataContext = menuListNode.ReadOnlyChildren;

                OpenContextMenu(menu, item);

                item.IsSubmenuOpen = true;

                // StaysOpen is set to false only after the submenu is open, so it closes when
                // focus moves away.
                menu.StaysOpen = false;
            }
            else
            {
                var viewModel = (DataContext as IFaderEventModuleSettings);
                if (viewModel != null)
                {
                    viewModel.SendNewSettingsFromMenuNode(functionMenuListNode);
                    menuListNode.IsSelected = true;

                    // Closing happens only when a view model is present; without one the menus
                    // stay open.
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
            // Touch input is handled only when ProcessUtil.ShouldHandleTouchEvents allows it;
            // otherwise the item waits for its Click.
            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            MenuItem_Click(sender);
        }

        #endregion

        #region Textbox logic

        /// <summary>
        /// Text that is not a number, or is negative, becomes -1 and nothing is sent, so the typed
        /// text stays as it is. A valid number is mapped to a regular for the current regularity.
        /// If no regular exists, the box is reset to the view model's value; typing 12 with no
        /// mapping shows the current display number or "-" again.
        /// </summary>
        private void RegularTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_regularTextBoxInputIgnore)
            {
                return;
            }

            IFaderEventModuleSettings? viewModel = DataContext as IFaderEventModuleSettings;
            var textDataType = sender as PriroraTextBox;

            int displayNumber = (textDataType != null && int.TryParse(textDataType.Text, out int parsedNumber)) ? parsedNumber : -1;

            if (viewModel != null && displayNumber >= 0)
            {

                int? regular = PathNumMapViewer.TheViewer.GetRegular(viewModel.Regularity, displayNumber);
                if (regular.HasValue)
                {
                    viewModel.SendNewSettingsFromNewRegular(regular.Value);
                }
                else
                {
                    RefreshRegularFromDataContext(viewModel.Regularity, viewModel.Regular);
                }
            }
        }

        #endregion

        #region Index Toggle

        /// <summary>
        /// The view model does the toggling; the button only forwards the click when a view model
        /// is present.
        /// </summary>
        private void IgnoreRegularButton_OnClick(object sender, RoutedEventArgs e)
        {
            IFaderEventModuleSettings? viewModel = DataContext as IFaderEventModuleSettings;

            if (viewModel != null)
            {
                viewModel.SendNewSettingsFromTogglingIgnoreRegular();
            }
        }

        #endregion

        /// <summary>
        /// Style applied to each submenu TouchContextMenu created in MenuItem_Click; it is null in
        /// design mode.
        /// </summary>
        private readonly Style m_menuStyle;

        /// <summary>
        /// True only while RefreshRegularFromDataContext is writing to the text box.
        /// </summary>
        private bool m_regularTextBoxInputIgnore;
    }
}
