/*
 * Forwards presses on the frequency, gain and Q knobs to the matching select command of the EQ
 * view model in DataContext. A press is ignored when the DataContext is not an EqControlViewModel
 * or when the sender is some other element.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Controls
{
    public partial class Parametric10EQControl : UserControl
    {
        public Parametric10EQControl()
        {
            InitializeComponent();
        }

        private void Knob_OnPress(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as EqControlViewModel;

            if (vm == null)
                return;

            if (sender == this.FreqKnob)
                vm.SelectFreq.SendPress();
            else if (sender == this.GainKnob)
                vm.SelectGain.SendPress();
            else if (sender == this.QKnob)
                vm.SelectQ.SendPress();
        }
    }
}
