#region using

using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;

#endregion

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Outboard control of the dac sensitivity
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal sealed class RouterCardDacGainFunction : MultiDacGainFunction
    {
        #region Constructors

        public RouterCardDacGainFunction(Card041 routerCard, int miniInstanceNumber)
            : base("DacGain", AssignerRegularity.Local, miniInstanceNumber, 0)
        {
            this.routerCard = routerCard;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the current sensitivity needs to updated to the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // One DacSettings object carrying the current gain is applied to every DAC on the
            // card, so all DACs share a single gain.
            var settings = new DacSettings
            {
                Gain = CurrentRealValue.RealValue
            };

            // A card with no DACs makes this a no-op.
            foreach (var cardIO in routerCard.Dacs())
            {
                cardIO.ApplySettings(settings);
            }
        }

        #endregion

        #region Fields

        private readonly Card041 routerCard;

        #endregion
    }
}
