/*
 * Turns encoder gestures on this control into button events on the ChannelStripFunctionViewModel
 * held in its DataContext, and does nothing when the DataContext is any other type. A double-click
 * sends FunctionSwitch a complete pre-press, press and release at once.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;

namespace ChannelView.Controls.Live
{
	/// <summary>
	/// Interaction logic for SelectionDesigner.xaml
	/// </summary>
	internal partial class SelectionDesigner : UserControl
	{
		public SelectionDesigner()
		{
			this.InitializeComponent();
		}
		private void OnEncoderDoubleClick(object sender, RoutedEventArgs e)
		{
			if (this.DataContext is ChannelStripFunctionViewModel)
			{
				var funcVM = (ChannelStripFunctionViewModel)this.DataContext;
				funcVM.FunctionSwitch.SendPrePress();
				funcVM.FunctionSwitch.SendPress();
				funcVM.FunctionSwitch.SendRelease();
			}
		}

		private void OnEncoderIsPressedChanged(object sender, PressEventArgs e)
		{
			if (this.DataContext is ChannelStripFunctionViewModel)
			{
				var funcVM = (ChannelStripFunctionViewModel)this.DataContext;
				// Press and release arrive as separate events, so FunctionPress stays held between
				// them, unlike the one-shot double-click.
				if (e.PressState)
				{
					funcVM.FunctionPress.SendPrePress();
					funcVM.FunctionPress.SendPress();
				}
				else
				{
					funcVM.FunctionPress.SendRelease();
				}
			}
		}
	}
}
