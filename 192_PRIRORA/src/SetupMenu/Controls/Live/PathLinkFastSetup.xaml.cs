/*
 * Drives a fast-setup panel with two mutually exclusive bus-send buttons and several value buttons
 * that open the virtual keyboard. A value button picks one of four text boxes by its own Name,
 * checks itself, resets that box's input text, then shows the keyboard above the path with the
 * button's Tag. The clicked button stays checked until the shared keyboard window reports closing.
 * The panel subscribes to that event only while it is visible, and the last clicked button is kept
 * in one field.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using PRIRORA.ViewModel.ChannelCopy;
using PRIRORA.VirtualKeyboard;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.SetupMenu.Controls.Live
{
	/// <summary>
	/// Interaction logic for PathLinkFastSetup.xaml
	/// </summary>
	public partial class PathLinkFastSetup
	{
		/// <summary>
		/// Button left checked by the latest keyboard request; it is unchecked and cleared once the
		/// keyboard closes.
		/// </summary>
		private PriroraButton _lastClickedSender;

		public PathLinkFastSetup()
		{
			InitializeComponent();
			
			IsVisibleChanged += PathLinkFastSetup_IsVisibleChanged;
			
			// Starts in full-bus mode; if DataContext is not set yet, only the two button states
			// change here.
			HandleFullBusButtonPress(this, new RoutedEventArgs());
		}

		private void PathLinkFastSetup_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				KeyboardWindow.Instance.KeyboardClosed += Instance_KeyboardClosed;
			}
			else
			{
				KeyboardWindow.Instance.KeyboardClosed -= Instance_KeyboardClosed;
			}
		}

		private void Instance_KeyboardClosed(object sender, System.EventArgs e)
		{
			if (_lastClickedSender != null)
			{
				_lastClickedSender.Checked = false;
				_lastClickedSender = null;
			}
		}

		private void CustomValueButton_Click(object sender, RoutedEventArgs e)
		{
			var name = string.Empty;
			var label = string.Empty;
			if (sender is PriroraButton button)
			{
				_lastClickedSender = button;
				name = button.Tag as string;
				button.Checked = true;
				label = button.Name;
			}
			PriroraTextBox textBox;
			// Names other than these four return before the keyboard opens, and the button stays
			// checked.
			if (label.Equals("InputTrim"))
			{
				textBox = keywords;
			}
			else if (label.Equals("FaderGain"))
			{
				textBox = firstId;
			}
			else if (label.Equals("StemBusLevel"))
			{
				textBox = parentData;
			}
			else if (label.Equals("AuxBusLevel"))
			{
				textBox = wrapperCache;
			}
			else
			{
				return;
			}
			
			(textBox.DataContext as UIFramework.Assigner.InputRealValueDisplayStringViewModel)?.ResetInputText();

			// A non-string Tag gives null, so the text is reset but no keyboard appears.
			if (name != null)
			{
				KeyboardWindow.ShowKeyboard(textBox, null,
					KeyboardWindow.VirtualKeyboardPositioningMode.AbovePath, name);
			}
		}

		private void HandleFullBusButtonPress(object sender, RoutedEventArgs e)
		{
			// The two bus buttons act as a radio pair: each handler checks its own button and
			// unchecks the other before notifying the view model.
			colorEnabled.Checked = true;
			reasonInstance.Checked = false;
			(DataContext as PathListLinkingAndCopyingViewModel)?.SelectFullBusSends.SendPress();
		}

		private void HandleDryBusButtonPress(object sender, RoutedEventArgs e)
		{
			reasonInstance.Checked = true;
			colorEnabled.Checked = false;
			(DataContext as PathListLinkingAndCopyingViewModel)?.SelectDryBusSends.SendPress();
		}
	}
}
