/*
 * Applies one DAC gain to the whole router card: each time UpdateHardware is called, the current
 * real value becomes the gain of every DAC on the card.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.IOCard;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.RouterCard;
using PRIRORA.NetworkTypes.IODevice;

namespace LocalIO.GenericControl
{
    sealed class RouterCardDacGainFunction : MultiDacGainFunction
    {
        private readonly Card041 routerCard;

        public RouterCardDacGainFunction(Card041 routerCard, int cardNumber)
            : base("DacGain", AssignerRegularity.PerInternalIO, cardNumber, 0)
        {
			this.routerCard = routerCard;
        }

        protected override void UpdateHardware()
        {
            // One settings object, with only Gain set in its initializer, is passed to every DAC.
            var settings = new DacSettings { Gain = CurrentRealValue.RealValue };

            foreach (var dac in routerCard.Dacs())
            {
                dac.ApplySettings(settings);
            }
        }
    }
}
