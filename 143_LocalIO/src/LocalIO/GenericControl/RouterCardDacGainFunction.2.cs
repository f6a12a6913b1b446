/*
 * Applies the function's current real value as the gain of every DAC on the card whenever the base
 * class asks for a hardware update.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Vanilla function class that handles dac gain functionality.
    /// </summary>
    internal sealed class RouterCardDacGainFunction : MultiDacGainFunction
    {
        private readonly Card041 card;

        public RouterCardDacGainFunction(Card041 card, int cardNumber)
            : base("DacGain",AssignerRegularity.Gpio,cardNumber,0)
        {
            this.card = card;
        }

        protected override void UpdateHardware()
        {
            // Only Gain is set here, and this single settings instance is passed to every DAC in
            // turn.
            DacSettings ioSettings = new DacSettings() { Gain = CurrentRealValue.RealValue };

            foreach (CardIO<DacSettings> dac in card.Dacs())
            {
                dac.ApplySettings(ioSettings);
            }
        }
    }
}
