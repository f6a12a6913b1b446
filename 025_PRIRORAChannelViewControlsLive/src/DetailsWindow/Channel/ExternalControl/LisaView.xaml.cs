/*
 * Code-behind whose two button click handlers set the LisaViewModel's ShowRightControls flag. The
 * right button sets it to true and the left button sets it to false. Both handlers return without
 * effect when the DataContext is not a LisaViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.ExternalControl
{
	/// <summary>
	/// Interaction logic for LisaView.xaml
	/// </summary>
	public partial class LisaView : UserControl
    {
        public LisaView()
        {
            InitializeComponent();
        }

		[UsedImplicitly]
		private void RightButtonClickHandler(object sender, RoutedEventArgs e)
		{
			if(!(DataContext is LisaViewModel viewModel))
				return;

			viewModel.ShowRightControls = true;
		}

		[UsedImplicitly]
		private void LeftButtonClickHandler(object sender, RoutedEventArgs e)
		{
			if (!(DataContext is LisaViewModel viewModel))
				return;

			viewModel.ShowRightControls = false;
		}
	}
}
