/*
 * Mirrors the ten-band panel: a press on the frequency, gain or Q knob of this six-band EQ calls
 * SendPress on the matching select command of the bound EqControlViewModel.
 */
using System.Windows.Controls;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.EQ
{
    /// <summary>
    /// Interaction logic for Parametric6EQControl.xaml.
    /// </summary>
    public partial class Parametric6EQControl : UserControl
    {
        public Parametric6EQControl()
        {
            InitializeComponent();
        }

        private void Knob_OnPress(object sender, System.Windows.RoutedEventArgs e)
        {
            // If DataContext is null or is not an EqControlViewModel, nothing is sent.
            if (!(DataContext is EqControlViewModel context))
            {
                return;
            }

            // Only the three named knobs are matched by reference, so a press from any other
            // sender falls through silently.
            if (sender == freqKnob)
            {
                context.SelectFreq.SendPress();
            }
            else if (sender == gainKnob)
            {
                context.SelectGain.SendPress();
            }
            else if (sender == qKnob)
            {
                context.SelectQ.SendPress();
            }
        }
    }
}
