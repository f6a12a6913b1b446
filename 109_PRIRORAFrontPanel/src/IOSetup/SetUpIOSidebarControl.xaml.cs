/*
 * Forwards clicks from the sidebar's buttons to the IoSetupViewModel held in DataContext. A menu
 * button switches the current view to the IoSetupView stored in its Tag, while the Dante buttons
 * toggle edit mode or call DeleteEditDevices or UnlinkEditDevices on the Dante setup. Each handler
 * does nothing when DataContext is not that view model.
 */
using System.Windows;
using PRIRORA.FrontPanel.Data.IOSetup;
using Button = PRIRORA.WpfCustomControls.PriroraButton;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for SetUpIOSidebarControl.xaml
    /// </summary>
    public partial class SetUpIOSidebarControl
    {
        public SetUpIOSidebarControl()
        {
            InitializeComponent();
        }

        private void MenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as IoSetupViewModel;
            var button = sender as FrameworkElement;
            // A button whose Tag is missing or of another type is ignored, so the current view
            // only ever changes to an actual IoSetupView value.
            if (model != null && button != null && button.Tag is IoSetupView)
            {
                model.CurrentIoSetupView = (IoSetupView)button.Tag;
            }
        }

        private void Dante_EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as IoSetupViewModel;
            if (model != null)
            {
                model.DanteIoSetup.IsEditMode = !model.DanteIoSetup.IsEditMode;
            }
        }

        private void Dante_DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as IoSetupViewModel;
            model?.DanteIoSetup.DeleteEditDevices();
        }

        private void Dante_UnlinkButton_OnClick(object sender, RoutedEventArgs e)
        {
            var model = DataContext as IoSetupViewModel;
            model?.DanteIoSetup.UnlinkEditDevices();
        }
    }
}
