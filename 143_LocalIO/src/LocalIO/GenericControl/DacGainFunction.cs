/*
 * Drives every DAC on the card from one shared gain control.
 */
namespace LocalIO.GenericControl {
    #region Using Directives

    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RouterCard;
    using PRIRORA.RouterCard.GenericControl.Functions;

    #endregion

    /// <summary>
    ///   A methods hook class for the DAC gain multi DAC function
    /// </summary>
    internal sealed class DacGainFunction : MultiDacGainFunction {
        #region Fields

        private readonly Card041 card;

        #endregion

        #region Constructors

        public DacGainFunction(Card041 card, int cardNumber) : base("DacGain", PRIRORA.NetworkTypes.AssignerRegularity.Complex, cardNumber, 0) {
            this.card = card;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a single DacSettings carrying only the current gain and publishes that same
        /// instance to each DAC device. Other DacSettings fields are left at their defaults. If the
        /// card has no DAC devices, nothing is sent.
        /// </summary>
        protected override void UpdateHardware() {
            var settings = new DacSettings {
                                               Gain = CheckXmlFile.RealValue
                                           };

            foreach (var device in IOCard.DatabaseProviderRegistryTree.ResolveDockingPane(card)) {
                device.PublishResource(settings);
            }
        }

        #endregion
    }
}
