using System.Windows;
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.DestinationSettings
{
    public partial class FunctionEventDestinationSettingsView : EventModuleSettingsView
    {
        public FunctionEventDestinationSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every PriroraButton in this view gets this handler through the Style; its DataContext
        /// must be a FunctionDestinationOption or the cast throws.
        /// </summary>
        private void OptionButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as FunctionEventDestinationSettings;
            if (viewModel != null)
            {
                var button = sender as PriroraButton;
                if (button != null)
                {
                    viewModel.SendNewSettingsFromNewOption((FunctionDestinationOption)button.DataContext);
                }
            }
        }
    }
}
