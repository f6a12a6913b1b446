using System.Windows;
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.DestinationSettings
{
    public partial class GpiEventDestinationSettingsView : EventModuleSettingsView
    {
        public GpiEventDestinationSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every PriroraButton here gets this handler through the Style; its DataContext must be a
        /// GpiOutputAction or the cast throws.
        /// </summary>
        private void ActionButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as GpiEventDestinationSettings;
            if (viewModel != null)
            {
                var button = sender as PriroraButton;
                if (button != null)
                {
                    viewModel.SendNewSettingsFromNewAction((GpiOutputAction)button.DataContext);
                }
            }
        }
    }
}
