using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings
{
    public partial class GpiEventModuleSettingsView : UserControl
    {
        public GpiEventModuleSettingsView()
        {
            InitializeComponent();
        }

        private void InvertedButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing unless an IGpiEventModuleSettings is bound and a PriroraButton raised
            // the click; then it sends the negation of the current Inverted value.
            if (DataContext is IGpiEventModuleSettings settings && sender is PriroraButton)
            {
                settings.SendNewSettingsFromOptions(!settings.Inverted);
            }
        }
    }
}
