namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics decoder speaker pair width.
    /// </summary>
    public enum AmbisonicsDecoderSpeakerPairWidth
    {
        /// <summary>
        /// The normal width.
        /// </summary>
        [Description("Normal")]
        Normal = 0,

        /// <summary>
        /// The narrow width.
        /// </summary>
        [Description("Narrow")]
        Narrow,

        /// <summary>
        /// The wide width.
        /// </summary>
        [Description("Wide")]
        Wide
    }

}
