namespace AudioEngine
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;


    /// <summary>
    /// Assigner function publishing the DSP hardware variant.
    /// </summary>
    internal class ViewCollection : AssignerFunction
    {
        /// <summary>
        /// The published value starts as Hardware051 until a variant is reported.
        /// </summary>
        private static readonly EnumValueEventArgs<DspHardwareVariant> initialValue =
            new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.Hardware051);


        /// <summary>
        /// The assigner name is the prefix followed by "DspHwVariant", so each prefix gives a
        /// separate function.
        /// </summary>
        public ViewCollection(string prefix)
            : base(
            prefix + "DspHwVariant",
            AssignerRegularity.DspSoundCard,
            0,
            0,
            DisplayAs.HardwareVariant,
            initialValue,
            InputValidity.AVB,
            OutputValidity.PatchPoints,
            DisplayUnits.secs,
            LedColourType.NoLed,
            true)
        {
        }


        /// <summary>
        /// Handler for incomming value events from the Hardware Variant
        /// </summary>
        /// <param name="e">Container for event data</param>
        protected override void Input(ValueEventArgs e)
        {
        }

    }
}
