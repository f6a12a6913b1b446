/*
 * A device slot view with a dropdown of device classifications. The user picks one by mouse click,
 * or by touch when touch handling is enabled. The view then asks its DevicesViewModel data context
 * to set the device at this view's DeviceNumber to that classification, and it closes the
 * dropdown. The selector button opens its own context menu and anchors the menu to itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.MutableConfiguration;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Tempest.IOLib;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Utilities;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;

namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    using UIFramework;

    using ViewModel.IO.Device;

    using WpfCustomControls;
    /// <summary>
    /// Interaction logic for DeviceSelectorView.xaml
    /// </summary>
    public partial class DeviceSelectorView : DeviceView
    {
        public DeviceSelectorView()
        {
            InitializeComponent();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            HandleMenuItemSelected(sender as MenuItem);
        }

        private void MenuItem_TouchUp(object sender, TouchEventArgs e)
        {
            // When touch handling is disabled, touches are ignored here and selection relies on
            // the click handler.
            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            HandleMenuItemSelected(sender as MenuItem);
        }

        private void HandleMenuItemSelected(MenuItem menuItem)
        {
            // Each menu item's DataContext is expected to be a Classification.
            var classification = menuItem.DataContext as Classification;
            PriroraAssert.Assert(classification != null);

            SetDeviceClassification(classification);

            // Close the dropdown once a classification has been chosen.
            SelectorButton.ContextMenu.IsOpen = false;
        }

        private void SetDeviceClassification(Classification classification)
        {
            // If the data context is not a DevicesViewModel, no device is changed, but the
            // dropdown still closes.
            var dataContext = this.DataContext as DevicesViewModel;
            if (dataContext != null)
            {
                dataContext.SetDevice.SetByClassification(DeviceNumber, classification);
            }
        }

        private void SelectorViewButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dropdownButton = sender as PriroraButton;
            if (dropdownButton != null)
            {
                // A button without a context menu does nothing when clicked.
                if (dropdownButton.ContextMenu == null)
                {
                    return;
                }

                dropdownButton.ContextMenu.PlacementTarget = dropdownButton;
                dropdownButton.ContextMenu.IsOpen = true;
            }
        }
    }
}
