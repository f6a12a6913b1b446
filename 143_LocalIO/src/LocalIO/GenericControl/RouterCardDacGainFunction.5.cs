using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Link the global gain with the DAC gain
    /// </summary>
    internal sealed class RouterCardDacGainFunction : MultiDacGainFunction
    {
        private readonly Card041 routerCard;

        public RouterCardDacGainFunction(Card041 routerCard, int cardNumber) : base("DacGain", AssignerRegularity.Project, cardNumber, 0)
        {
            this.routerCard = routerCard;
        }
        /// <summary>
        /// Applies the gain to every dac
        /// </summary>
        protected override void UpdateHardware()
        {
            // One settings object carrying only the current gain is applied to every DAC, so all
            // DACs end up at the same gain.
            var value = new DacSettings { Gain = CurrentRealValue.RealValue };
            foreach (var dac in routerCard.Dacs())
            {
                dac.ApplySettings(value);
            }
        }
    }
}
