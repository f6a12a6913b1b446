/*
 * User control code-behind, derived from EventModuleSettingsView, that only loads its markup
 * content on construction.
 */
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;

namespace PRIRORA.FrontPanel.Controls.EventManagement.DestinationSettings
{
    public partial class UserKeyTallyEventDestinationSettingsView : EventModuleSettingsView
    {
        public UserKeyTallyEventDestinationSettingsView()
        {
            InitializeComponent();
        }
    }
}
