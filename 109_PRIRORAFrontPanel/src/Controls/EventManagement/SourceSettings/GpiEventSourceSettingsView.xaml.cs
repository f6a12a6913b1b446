/*
 * Code-behind for the GPI event-source settings view, built on EventModuleSettingsView. Its only
 * handler turns an action-button press into GpiEventSourceSettings.SendNewSettingsFromNewAction,
 * passing the GpiInputAction bound as that button's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.SourceSettings
{
    //========================================================================================================================
    public partial class GpiEventSourceSettingsView : EventModuleSettingsView
    //========================================================================================================================
    {
        //--------------------------------------------------------------------------------------------------------------------
        public GpiEventSourceSettingsView()
        //--------------------------------------------------------------------------------------------------------------------
        {
            InitializeComponent();
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void ActionButton_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Does nothing without a GpiEventSourceSettings context or when the sender is not a
            // PriroraButton.
            var dataContext = DataContext as GpiEventSourceSettings;
            if (dataContext != null)
            {
                if (sender is PriroraButton button)
                {
                    // Each action button must carry a GpiInputAction as its DataContext; the value
                    // is unboxed directly, so any other type throws InvalidCastException and a
                    // null DataContext throws NullReferenceException.
                    dataContext.SendNewSettingsFromNewAction((GpiInputAction)button.DataContext);
                }
            }
        }
    }
}
