using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.SourceSettings
{
    public partial class UserKeyEventSourceSettingsView : EventModuleSettingsView
    {
        public UserKeyEventSourceSettingsView()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Raised for every PriroraButton in this view through the resource Style; each button's
        /// DataContext is the UserKeyActions item it shows.
        /// </summary>
        private void ActionButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the view's DataContext is UserKeyEventSourceSettings.
            if (this.DataContext is UserKeyEventSourceSettings src)
            if (sender is PriroraButton btn)
            {
                src.SendNewSettingsFromNewAction(((UserKeyAction)btn.DataContext));
            }
        }
    }
}
