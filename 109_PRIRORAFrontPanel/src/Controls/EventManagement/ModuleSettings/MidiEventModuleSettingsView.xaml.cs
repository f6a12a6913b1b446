/*
 * Forwards two control events to an IMidiEventModuleSettings object read from DataContext, asking
 * it to send new settings; with no such object bound, both events are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Events;

namespace PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings
{
    public partial class MidiEventModuleSettingsView : UserControl
    {
        public MidiEventModuleSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike the GPI inverted handler, any sender triggers a resend, and no new value is
        /// passed.
        /// </summary>
        private void IncDecViewControl_OnValueChanged(object sender, EventArgs e)
        {
            if (DataContext is IMidiEventModuleSettings settings)
            {
                settings.SendNewSettingsAfterIncDecChange();
            }
        }

        /// <summary>
        /// Passes no state, so the settings object's current values alone decide the toggle.
        /// </summary>
        private void AllChannelsButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is IMidiEventModuleSettings settings)
            {
                settings.SendNewSettingsFromTogglingAllChannels();
            }
        }
    }
}
