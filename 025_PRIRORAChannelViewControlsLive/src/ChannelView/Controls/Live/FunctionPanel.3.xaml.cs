/*
 * Turns encoder gestures on this panel into switch messages on the ChannelStripFunctionViewModel
 * held in the DataContext. A double click sends FunctionSwitch one complete pre-press, press and
 * release cycle. A change in press state drives FunctionPress in two halves: pre-press and press
 * when it goes down, then release when it comes up. Both handlers do nothing when the DataContext
 * is not that view model.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace ChannelView.Controls.Live
{
    /// <summary>
    /// Interaction logic for FunctionPanel.xaml
    /// </summary>
    internal partial class FunctionPanel : UserControl
    {
        public FunctionPanel()
        {
            InitializeComponent();
        }

        private void OnEncoderDoubleClick(object sender, RoutedEventArgs e)
        {
            ChannelStripFunctionViewModel csFunctionViewModel = DataContext as ChannelStripFunctionViewModel;
            if (csFunctionViewModel != null)
            {
                csFunctionViewModel.FunctionSwitch.SendPrePress();
                csFunctionViewModel.FunctionSwitch.SendPress();
                csFunctionViewModel.FunctionSwitch.SendRelease();
            }
        }

        private void OnEncoderIsPressedChanged(object sender, PressEventArgs e)
        {
            ChannelStripFunctionViewModel csFunctionViewModel = DataContext as ChannelStripFunctionViewModel;
            if (csFunctionViewModel != null)
            {
                // True means the encoder went down; the release waits for a later event with
                // false, so FunctionPress stays pressed while the encoder is held.
                if (e.PressState)
                {
                    csFunctionViewModel.FunctionPress.SendPrePress();
                    csFunctionViewModel.FunctionPress.SendPress();
                }
                else
                    csFunctionViewModel.FunctionPress.SendRelease();
            }
        }
    }
}
