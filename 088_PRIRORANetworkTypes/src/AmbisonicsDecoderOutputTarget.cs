namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics decoder output target.
    /// </summary>
    public enum AmbisonicsDecoderOutputTarget
    {
        /// <summary>
        /// The multi-speaker output target.
        /// </summary>
        [Description("Multi-Speaker")]
        MultiSpeaker = 0,

        /// <summary>
        /// The binaural output target.
        /// </summary>
        [Description("Binaural")]
        Binaural,

        /// <summary>
        /// The crosstalk cancelled output target.
        /// </summary>
        [Description("Crosstalk Cancelled")]
        CrosstalkCancelled
    }

}
