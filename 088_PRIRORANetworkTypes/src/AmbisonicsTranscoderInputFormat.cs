namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics transcoder input format type.
    /// </summary>
    public enum AmbisonicsTranscoderInputFormat
    {
        /// <summary>
        /// The AFormat(SENN_AMBEO) Sennheiser AMBEO input format
        /// </summary>
        [Description("Sennheiser AMBEO")]
        AFormatSennAmbeo = 0,

        /// <summary>
        /// The AFormat(SFIELD_SPS200) B-Format input format
        /// </summary>
        [Description("A - Type 2")]
        AFormatSfieldSps200,

        /// <summary>
        /// The BFormat(FUMA) B-format FuMa input format
        /// </summary>
        [Description("B - FuMa")]
        BFormatFuMa,

        /// <summary>
        /// The BFormat(AMBI_X) B-Format AmbiX input format
        /// </summary>
        [Description("B - AmbiX")]
        BFormatAmbiX
    }
}
