/*
 * Applies a single DAC gain value to every DAC on a router card.
 */
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace LocalIO.GenericControl
{
    internal sealed class RouterCardDacGainFunction : MultiDacGainFunction
    {
        public RouterCardDacGainFunction(Card041 routerCard, int cardNumber) : base("DacGain", AssignerRegularity.Mediocre, cardNumber, 0)
        {
            this.routerCard = routerCard;
        }

        protected override void UpdateHardware()
        {
            // Builds one settings object with only Gain taken from the current real value, leaving
            // the other properties at their defaults. That same object is then applied to each DAC
            // in turn.
            DacSettings dacSettings = new DacSettings
            {
                Gain = base.CurrentRealValue.RealValue
            };
            foreach (CardIO<DacSettings> dac in this.routerCard.Dacs())
            {
                dac.ApplySettings(dacSettings);
            }
        }

        private readonly Card041 routerCard;
    }
}
