using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;

namespace PRIRORA.FrontPanel.Controls.EventManagement.SourceSettings
{
    //========================================================================================================================
    public partial class FunctionEventSourceSettingsView : EventModuleSettingsView
    //========================================================================================================================
    {
        //--------------------------------------------------------------------------------------------------------------------
        public FunctionEventSourceSettingsView()
        //--------------------------------------------------------------------------------------------------------------------
        {
            // This only loads the markup. Its behaviour comes from EventModuleSettingsView, which
            // this view extends.
            InitializeComponent();
        }
    }
}
