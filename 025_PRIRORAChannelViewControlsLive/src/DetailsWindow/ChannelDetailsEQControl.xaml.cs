/*
 * Handles input for an EQ details control. Two buttons each toggle their own context menu and
 * place it to the left of the button. An FFT settings toggle is flipped on each press. On
 * deactivation it is cleared only when neither the settings element nor its panel has the mouse or
 * a touch over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    public partial class ChannelDetailsEQControl : UserControl
    {
        public ChannelDetailsEQControl()
        {
            InitializeComponent();
        }

        private void EqBandResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Placement is set before IsOpen so that the menu opens on the left side.
            EqBandResetButton.ContextMenu.Placement = PlacementMode.Left;
            // Toggling IsOpen means a second click closes a menu that is already open.
            EqBandResetButton.ContextMenu.IsOpen = !EqBandResetButton.ContextMenu.IsOpen;
        }

        private void FilterTypeButton_Click(object sender, RoutedEventArgs e)
        {
            FilterTypeButton.ContextMenu.Placement = PlacementMode.Left;
            FilterTypeButton.ContextMenu.IsOpen = !FilterTypeButton.ContextMenu.IsOpen;
        }

        private void On_Fft_Settings_Pressed(object sender, RoutedEventArgs e)
        {
            FftMenuButton.Checked = !FftMenuButton.Checked;
        }

        private void On_Fft_Settings_Deactivated(object sender, RoutedEventArgs e)
        {
            // The button stays checked while the mouse or any touch is over either settings
            // element.
            if (!FftSettings.IsMouseOver
                && !FftSettings_Panel.IsMouseOver
                && !FftSettings.AreAnyTouchesOver
                && !FftSettings_Panel.AreAnyTouchesOver
                && FftMenuButton.Checked)
                FftMenuButton.Checked = false;
        }
    }
}
