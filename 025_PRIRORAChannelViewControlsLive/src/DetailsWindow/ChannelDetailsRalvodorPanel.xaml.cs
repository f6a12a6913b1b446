/*
 * Lets the user pick a misc solo feed value from a touch context menu. Each click on the solo
 * button rebuilds the menu from the assigner's valid value names. When the output is valid it
 * checks the item that matches the current value, then attaches the menu to the button and toggles
 * it open to the left. Releasing the left mouse button on an item, or touching up on it on a
 * console, requests that value name and closes the menu. Closing also detaches the menu from the
 * button.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using ChannelView.ViewModels.Live.DetailsWindow;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    public partial class ChannelDetailsRalvodorPanel : UserControl
    {
        /// <summary>
        /// One menu instance is reused for every opening, and its items are rebuilt on each click.
        /// </summary>
        private readonly TouchContextMenu m_miscSoloContextMenu;

        public ChannelDetailsRalvodorPanel()
        {
            InitializeComponent();

            m_miscSoloContextMenu = new TouchContextMenu { StaysOpen = false };

            m_miscSoloContextMenu.Closed += m_miscSoloContextMenu_Closed;
        }

        /// <summary>
        /// The item's Tag holds the value name string set in PopulateMiscSoloMenu, and that string
        /// is sent as the requested value. Without a ChannelDetailsViewModel nothing is requested,
        /// but the menu still closes.
        /// </summary>
        private void miscSoloItem(MenuItem item)
        {
            ChannelDetailsViewModel vm = DataContext as ChannelDetailsViewModel;
            if (vm != null)
            {
                vm.MiscSoloFeed.RequestSetValue((string) item.Tag);
            }

            m_miscSoloContextMenu.IsOpen = false;
        }

        private void miscSoloItem_TouchUp(object sender, TouchEventArgs e)
        {
            MenuItem item = (MenuItem) sender;
            miscSoloItem(item);
        }

        private void miscSoloItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            miscSoloItem(item);
        }

        private void m_miscSoloContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            m_miscSoloButton.ContextMenu = null;
        }

        private void m_miscSoloButton_Click(object sender, RoutedEventArgs e)
        {
            // Populating runs before the check marks are set, because it replaces every item.
            PopulateMiscSoloMenu();

            ChannelDetailsViewModel vm = (DataContext as ChannelDetailsViewModel);
            if (vm != null)
            {
                GenericEnumValueNameAssignerControlViewModel assignerCtrl = vm.MiscSoloFeed;

                if (assignerCtrl.OutputValid == OutputValidity.OutputValid)
                {
                    string selectedValue = assignerCtrl.ValueName;

                    // For example, if ValueName is "B" and the items are "A", "B" and "C", only
                    // "B" ends up checked and the others are cleared.
                    foreach (MenuItem item in m_miscSoloContextMenu.Items)
                    { item.IsChecked = ((string)item.Tag) == selectedValue; }
                }
            }

            m_miscSoloButton.ContextMenu = m_miscSoloContextMenu;
            m_miscSoloContextMenu.PlacementTarget = m_miscSoloButton;
            m_miscSoloContextMenu.Placement = PlacementMode.Left;
            // Toggling means a click while the menu is open closes it instead of reopening it.
            m_miscSoloButton.ContextMenu.IsOpen = !m_miscSoloButton.ContextMenu.IsOpen;
        }

        private void PopulateMiscSoloMenu()
        {
            m_miscSoloContextMenu.Items.Clear();

            ChannelDetailsViewModel vm = (DataContext as ChannelDetailsViewModel);
            if (vm != null)
            {
                GenericEnumValueNameAssignerControlViewModel assignerCtrl = vm.MiscSoloFeed;
                
                // Items are listed when either the input or the output is valid. If neither is
                // valid, the menu opens empty.
                if (assignerCtrl.InputValid == InputValidity.InputValid || assignerCtrl.OutputValid == OutputValidity.OutputValid)
                {
                    foreach (string valueName in assignerCtrl.ValidValueNames)
                    {
                        MenuItem item = new MenuItem();
                        item.Header = valueName;
                        item.Tag = valueName;

                        m_miscSoloContextMenu.Items.Add(item);

                        item.PreviewMouseLeftButtonUp += miscSoloItem_PreviewMouseLeftButtonUp;
                        // Touch handling is added only when running on a console or pretending to
                        // be one. The mouse-up handler is attached in every case.
                        if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                            item.TouchUp += miscSoloItem_TouchUp;
                    }
                }
            }
        }
    }
}
