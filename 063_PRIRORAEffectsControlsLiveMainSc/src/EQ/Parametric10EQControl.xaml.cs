/*
 * Forwards press events from this ten-band EQ panel's frequency, gain and Q knobs to the matching
 * select command on the bound EqControlViewModel by calling SendPress on it.
 */
using System.Windows.Controls;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.EQ
{
    /// <summary>
    /// Interaction logic for Parametric10EQControl.xaml.
    /// </summary>
    public partial class Parametric10EQControl : UserControl
    {
        public Parametric10EQControl()
        {
            InitializeComponent();
        }

        private void Knob_OnPress(object sender, System.Windows.RoutedEventArgs e)
        {
            // A null or differently typed DataContext turns the press into a no-op.
            if (!(DataContext is EqControlViewModel context))
            {
                return;
            }

            // Senders are compared by reference with the named knobs, and a sender matching none
            // of them is ignored.
            if (sender == this.freqKnob)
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
