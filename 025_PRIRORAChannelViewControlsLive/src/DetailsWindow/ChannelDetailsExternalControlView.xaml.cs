/*
 * Offers the channel's soundscape mapping areas in a touch context menu. On hold-release of the
 * selection button, the menu is refilled from the view model's mapping-area assigners. It is then
 * attached to the button and toggled open to its right, and it is detached again when it closes.
 * Choosing an item by touch, or by a click with no stylus device active, sends a press to that
 * item's assigner and closes the menu. One menu instance is reused, so every populate clears its
 * items first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using ChannelView.ViewModels.Live.DetailsWindow;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    public partial class ChannelDetailsExternalControlView : UserControl
    {
        /// <summary>
        /// Created once in the constructor and shared by every opening. It is set as the button's
        /// ContextMenu only while it is shown.
        /// </summary>
        private readonly TouchContextMenu m_contextMenu;

        public ChannelDetailsExternalControlView()
        {
            InitializeComponent();

            m_contextMenu = new TouchContextMenu
                                {
                                    StaysOpen = false,
                                    FlowDirection = FlowDirection.LeftToRight
                                };

            m_contextMenu.Closed += m_contextMenu_Closed;
        }

        private ChannelDetailsViewModel ViewModel
        {
            // Null when DataContext is absent or is not a ChannelDetailsViewModel.
            get { return DataContext as ChannelDetailsViewModel; }
        }

        private void MappingAreaSelectionButton_OnHoldRelease(object sender, RoutedEventArgs e)
        {
            PopulateMappingAreaMenu();

            // With no mapping areas nothing is attached or opened.
            if (m_contextMenu.Items.Count > 0)
            {
                MappingAreaSelectionButton.ContextMenu = m_contextMenu;
                m_contextMenu.PlacementTarget = MappingAreaSelectionButton;
                m_contextMenu.Placement = PlacementMode.Right;
                MappingAreaSelectionButton.ContextMenu.IsOpen = !MappingAreaSelectionButton.ContextMenu.IsOpen;
            }
        }

        private void m_contextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Detaching after close keeps the menu bound to the button only during a selection.
            MappingAreaSelectionButton.ContextMenu = null;
        }

        private void PopulateMappingAreaMenu()
        {
            m_contextMenu.Items.Clear();

            foreach (LedSwitchAssignerControlViewModel vm in ViewModel.OscViewModel.DbSoundscape.SoundscapeMappingAreas)
            {
                // Each item carries its assigner in Tag for SelectMappingArea. Its check mark is
                // the area's LED state at the moment the menu is built.
                MenuItem button = new MenuItem
                    {
                        Header = vm.LongFunctionLegend,
                        Tag = vm,
                        IsChecked = vm.BoolLedState
                    };

                button.Click += Item_Click;
                // TouchUp selects on touch input; Click skips the mouse input promoted from touch.
                button.TouchUp += Item_TouchUp;
                m_contextMenu.Items.Add(button);
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // Clicks raised while a stylus or touch device is current are ignored because
            // Item_TouchUp already handles that input. Without this check, one tap would send two
            // presses.
            if (Stylus.CurrentStylusDevice != null)
                return;

            SelectMappingArea(sender as MenuItem);
        }

        private void Item_TouchUp(object sender, TouchEventArgs e)
        {
            SelectMappingArea(sender as MenuItem);
        }

        private void SelectMappingArea(MenuItem item)
        {
            PriroraAssert.Assert(item != null, "Menu item is null");
            LedSwitchAssignerControlViewModel assigner = item.Tag as LedSwitchAssignerControlViewModel;

            // An item whose Tag is not an assigner sends nothing but still closes the menu.
            if (assigner != null)
                assigner.SendPress();

            m_contextMenu.IsOpen = false;
        }
    }
}
