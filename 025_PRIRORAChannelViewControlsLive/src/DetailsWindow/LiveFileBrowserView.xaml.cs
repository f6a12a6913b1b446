/*
 * Code-behind for a file browser view whose only logic opens the on-screen keyboard for the
 * new-directory text box when its button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.VirtualKeyboard;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for LiveFileBrowserView.xaml
	/// </summary>
	public partial class LiveFileBrowserView : UserControl
	{
		public LiveFileBrowserView()
		{
			InitializeComponent();
		}

		private void NewDirButton_OnClick(object sender, RoutedEventArgs e)
		{
			KeyboardWindow.ShowKeyboard(NewDirectoryTextBox, null);
		}
	}
}
