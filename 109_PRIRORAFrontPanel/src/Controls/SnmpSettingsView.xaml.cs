/*
 * Maps SNMP setting clicks and text edits onto members of the SnmpSettingsViewModel in the
 * DataContext. Each button handler returns early if the DataContext is not that type. The enable
 * and disable buttons both read SnmpEnabled.BoolLedState to choose what to send. The username is
 * sent on every edit, while the privacy and authentication text is only copied into overlay
 * controls.
 */
namespace PRIRORA.FrontPanel.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ViewModel;

    /// <summary>
    /// Interaction logic for SnmpSettingsView.xaml
    /// </summary>
    public partial class SnmpSettingsView : UserControl
    {
        public SnmpSettingsView()
        {
            InitializeComponent();
        }

        void ExternalCommsSnmpExportMibButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is SnmpSettingsViewModel viewModel))
            {
                return;
            }

            viewModel.ExportMibFile.SendPress();
        }

        void ExternalCommsSnmpEnableButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is SnmpSettingsViewModel viewModel))
            {
                return;
            }

            // This button toggles: a true BoolLedState sends off and a false one sends on, so two
            // clicks in a row give off then on.
            if (viewModel.SnmpEnabled.BoolLedState)
            {
                viewModel.SnmpEnabled.SendOff();
            }
            else
            {
                viewModel.SnmpEnabled.SendOn();
            }
        }

        void ExternalCommsSnmpDisableButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is SnmpSettingsViewModel viewModel))
            {
                return;
            }

            // Disable sends a press only while BoolLedState is true and does nothing once it is
            // false.
            if (viewModel.SnmpEnabled.BoolLedState)
            { 
                viewModel.SnmpEnabled.SendPress();
            }
        }

        /// <summary>
        /// The full current text is sent on each change, so typing "ab" sends "a" and then "ab".
        /// </summary>
        void Username_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            (this.DataContext as SnmpSettingsViewModel)?.SnmpUsername.Send(this.UsernameTextBox.Text);
        }

        void Privacy_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is copied into the overlay's Password property and is not passed to the
            // view model in this handler.
            this.PrivacyOverlay.Password = this.PrivacyTextBox.Text;
        }

        void Authentication_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            this.AuthenticationOverlay.Password = this.AuthenticationTextBox.Text;
        }
    }
}
