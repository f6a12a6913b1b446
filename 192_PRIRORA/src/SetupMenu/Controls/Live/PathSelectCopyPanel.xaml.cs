/*
 * Turns panel button clicks into requests on a PathListLinkingAndCopyingViewModel held in
 * DataContext, and ignores clicks when DataContext is another type. Selection buttons carry a
 * PathSelectMode in their Tag.
 */
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.ViewModel.ChannelCopy;
using PRIRORA.WpfCustomControls;
using System.Windows;

namespace PRIRORA.SetupMenu.Controls.Live
{
	/// <summary>
	/// Interaction logic for PathSelectCopyPanel.xaml
	/// </summary>
	public partial class PathSelectCopyPanel
	{
		public PathSelectCopyPanel()
		{
			InitializeComponent();
		}

		private void SelectionButton_Click(object sender, RoutedEventArgs e)
		{
			if (DataContext is PathListLinkingAndCopyingViewModel viewModel)
			{
				if (sender is FrameworkElement element && element.Tag is PathSelectMode mode)
				{
					viewModel.SelectMode.RequestSetValue(mode);
				}
			}
		}

		private void FastSetupButton_Click(object sender, RoutedEventArgs e)
		{
			if (DataContext is PathListLinkingAndCopyingViewModel viewModel)
			{
				if (sender is PriroraButton button)
				{
					// Works from the button's current state: an unchecked button requests
					// FastSetup and expands the panel, and a checked one requests Normal and
					// collapses it.
					var enabled = !button.Checked;
					viewModel.LinkMode.RequestSetValue(enabled ? PathLinkMode.FastSetup : PathLinkMode.Normal);
					viewModel.FastSetupExpanded = enabled;
				}
			}
		}
	}
}
