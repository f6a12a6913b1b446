using System.Windows;
using System.Windows.Controls;

using PRIRORA.ViewModel.ChannelCopy;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for PathCopyPanel.xaml
	/// </summary>
	public partial class PathCopyPanel : UserControl
	{
		#region Lifetime

		public PathCopyPanel()
		{
			InitializeComponent();
		}

		#endregion Lifetime

		#region Event Handlers

		/// <summary>
		/// Keeps the two section buttons exclusive: the sender is checked and the other cleared. A
		/// sender matching neither clears both.
		/// </summary>
		private void CopySectionButton_Click(object sender, RoutedEventArgs e)
		{
			SettingsCopyButton.Checked = (object)SettingsCopyButton == sender;
			BusFeedCopyButton.Checked = (object)BusFeedCopyButton == sender;
		}

		private void BusFeedCopyButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// If Bus feed copy changes its enabled state and is the currently checked copy section -
			// this can happen after softkeys are cleared - default to settings copy mode
			if (BusFeedCopyButton.Checked)
				CopySectionButton_Click(SettingsCopyButton, null);
		}

		#endregion Event Handlers
	}
}
