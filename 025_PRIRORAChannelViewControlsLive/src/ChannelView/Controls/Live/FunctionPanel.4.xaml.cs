/*
 * Code-behind that turns encoder gestures into switch messages on the bound
 * ChannelStripFunctionViewModel. A double click sends FunctionSwitch a whole pre-press, press and
 * release sequence at once, while press-state changes split the FunctionPress sequence between
 * pressing and letting go.
 */
using System.Windows;
using System.Windows.Controls;

using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;

namespace ChannelView.Controls.Live
{
	internal partial class ControlTree : UserControl
	{
		public ControlTree()
		{
			InitializeComponent();
		}

		private void OnEncoderDoubleClick(object sender, RoutedEventArgs e)
		{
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
				// Pre-press and press go out together when pressed, and release waits for the
				// false state, so the press stays held until the encoder is let go.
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
