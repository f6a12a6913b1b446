namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics decoder mode.
    /// </summary>
    public enum AmbisonicsDecoderMode
    {
        /// <summary>
        /// The dual-band mode.
        /// </summary>
        [Description("Dual-Band")]
        DualBand = 0,

        /// <summary>
        /// The in-phase mode.
        /// </summary>
        [Description("In-Phase")]
        InPhase
    }

}
