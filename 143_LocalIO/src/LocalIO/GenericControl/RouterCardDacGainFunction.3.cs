using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// An assigner function that supports sending an DacGain to the Dacs.
    /// </summary>
    internal sealed class RouterCardDacGainFunction : MultiDacGainFunction
    {
        private readonly Card041 routerCard;    // Card041 which contains the Dac's.

        public RouterCardDacGainFunction(Card041 user, int myData)
            : base("DacGain", AssignerRegularity.DetailTrace, myData, 0)
        {
            this.routerCard = user;
        }

        /// <summary>
        /// Take the last received value of Gain and apply to each Card I/O.
        /// </summary>
        protected override void UpdateHardware()
        {
            // One settings object carrying only the gain is applied to every DAC on the card, so
            // all DACs get the same gain.
            PRIRORA.NetworkTypes.IODevice.DacSettings settings = new PRIRORA.NetworkTypes.IODevice.DacSettings
            {
                Gain = this.CurrentRealValue.RealValue
            };
            foreach (PRIRORA.IOCard.CardIO<PRIRORA.NetworkTypes.IODevice.DacSettings> cardIO in this.routerCard.Dacs())
            {
                cardIO.ApplySettings(settings);
            }
        }
    }
}
