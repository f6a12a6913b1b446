/*
 * Code-behind for a WPF user control whose rename button opens the on-screen keyboard, captioned
 * with the rename target taken from the control's file browser view model.
 */
using System.Windows.Controls;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.VirtualKeyboard;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Interaction logic for FileBrowserEditButtonsView.xaml
    /// </summary>
    public partial class FileBrowserEditButtonsView : UserControl
    {
        //=========================================================================
        public FileBrowserEditButtonsView()
        {
            InitializeComponent();
        }

        //=========================================================================
        private void RenameButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The 'as' cast yields null when the DataContext is absent or of another type, so the
            // keyboard still opens, only with a null caption, instead of throwing.
            var fileViewModel = DataContext as DualPaneFileBrowserViewModel;

            string fileName = null;
            if (fileViewModel != null)
                fileName = $"Rename '{fileViewModel.RenameStr}'";

            KeyboardWindow.ShowKeyboard(pathOverride, null,
                default(KeyboardWindow.VirtualKeyboardPositioningMode), fileName, false);
        }
    }
}
