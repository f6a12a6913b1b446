namespace LocalIO.GenericControl
{
    using PRIRORA.IOCard;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RouterCard;
    using PRIRORA.RouterCard.GenericControl.Functions;

    /// <summary>
    /// Applies a common gain to all DACs of a router card.
    /// </summary>
    internal sealed class 
    DacGainFunction :
        MultiDacGainFunction
    {
        /// <summary>
        /// DAC gain assigner function.
        /// </summary>
        /// <param name="router">Router card whose DACs this function controls.</param>
        /// <param name="cardNumber">Card number.</param>
        public
        DacGainFunction
        (
            Card041 router,
            int cardNumber
        )
            :
            base
            (
                "DacGain",
                AssignerRegularity.Regular,
                cardNumber,
                0
            )
        {
            this.router = router;
        }

        private readonly Card041
        router;

        protected
        override
        void
        UpdateHardware()
        {
            // One gain value is applied to every DAC, so they cannot hold different gains through
            // this function.
            var dacSettings = new DacSettings { Gain = CurrentRealValue.RealValue };

            foreach (var dac in router.Dacs())
            {
                dac.ApplySettings(dacSettings);
            }
        }
    }
}
