/*
 * Code-behind for a file browser view that puts back the list's single selection if it has been
 * cleared by the time the list loses keyboard focus. It also exposes a list style and a
 * column-header flag, and opens an on-screen keyboard for the new-directory text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.VirtualKeyboard;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Logique d'interaction pour FileBrowserView.xaml
    /// </summary>
    public partial class FileBrowserView
    {
        /// <summary>
        /// Selection taken when the view loads; it is cleared after one restore, so the selection
        /// is put back at most once per load.
        /// </summary>
        private object previousSelectedItem;

        public FileBrowserView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            FileBrowserList.LostKeyboardFocus += FileBrowserListOnLostKeyboardFocus;
        }

        public static readonly DependencyProperty FileListStyleProperty =
            DependencyProperty.Register(nameof(FileListStyle), typeof(Style), typeof(FileBrowserView),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty DisplayColumnHeadersProperty =
            DependencyProperty.Register(nameof(DisplayColumnHeaders), typeof(bool), typeof(FileBrowserView),
                                        new PropertyMetadata(false));

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            previousSelectedItem = FileBrowserList.SelectedItem;
        }

        private void FileBrowserListOnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Restores only in single-selection mode, and only when a remembered item exists and
            // the list has lost its selection.
            if (previousSelectedItem != null && FileBrowserList.SelectedItem == null &&
                FileBrowserList.SelectionMode == SelectionMode.Single)
            {
                FileBrowserList.SelectedItem = previousSelectedItem;
                previousSelectedItem = null;
            }
        }

        public Style FileListStyle
        {
            get => (Style)GetValue(FileListStyleProperty);
            set => SetValue(FileListStyleProperty, value);
        }

        public bool DisplayColumnHeaders
        {
            get => (bool)GetValue(DisplayColumnHeadersProperty);
            set => SetValue(DisplayColumnHeadersProperty, value);
        }

        private void NewDirButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the on-screen keyboard with NewDirTextBox as its target, so the user can type
            // the new directory name.
            KeyboardWindow.ShowKeyboard(NewDirTextBox, null);
        }
    }
}
