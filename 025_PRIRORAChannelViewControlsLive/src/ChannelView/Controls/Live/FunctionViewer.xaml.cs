/*
 * Turns encoder gestures into function messages on a ChannelStripFunctionViewModel: a double click
 * sends FunctionSwitch a complete pre-press, press and release, while press-state changes hold
 * FunctionPress down until released.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;

namespace ChannelView.Controls.Live
{
	internal partial class StreamTree : UserControl
	{
		public StreamTree()
		{
			InitializeComponent();
		}

		private void OnEncoderDoubleClick(object sender, RoutedEventArgs e)
		{
			// Either gesture is ignored unless DataContext is that view model.
			if (DataContext is ChannelStripFunctionViewModel viewModel)
			{
				viewModel.FunctionSwitch.SendPrePress();
				viewModel.FunctionSwitch.SendPress();
				viewModel.FunctionSwitch.SendRelease();
			}
		}

		private void OnEncoderIsPressedChanged(object sender, PressEventArgs e)
		{
			if (DataContext is ChannelStripFunctionViewModel viewModel)
			{
				if (e.PressState)
				{
					viewModel.FunctionPress.SendPrePress();
					viewModel.FunctionPress.SendPress();
				}
				else
				{
					viewModel.FunctionPress.SendRelease();
				}
			}
		}
	}
}
