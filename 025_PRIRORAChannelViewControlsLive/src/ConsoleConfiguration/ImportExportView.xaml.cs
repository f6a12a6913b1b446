/*
 * Code-behind for an import/export view whose export click handler opens the virtual keyboard
 * attached to the ExportName text box.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.VirtualKeyboard;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for ImportExportView.xaml
    /// </summary>
    public partial class ImportExportView : UserControl
    {
        public ImportExportView()
        {
            InitializeComponent();
        }
        
        private void ExportButton_OnClick(object sender, RoutedEventArgs e)
        {
            string prompt = null;
            // prompt stays null for a blank name; otherwise appending to null gives just the new
            // text, so the name Show1 yields Export 'Show1'.
            if (!string.IsNullOrWhiteSpace(ExportName.Text))
            {
                prompt += "Export '" + ExportName.Text + "'";
            }
            KeyboardWindow.ShowKeyboard(ExportName, null, KeyboardWindow.VirtualKeyboardPositioningMode.AttachToControl, prompt, false);
        }
    }
}
