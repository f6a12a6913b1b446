namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics decoder multi speaker format.
    /// </summary>
    public enum AmbisonicsDecoderMultiSpeakerFormat
    {
        /// <summary>
        /// The 4.0 standard.
        /// </summary>
        [Description("4.0")]
        Standard40 = 0,

        /// <summary>
        /// The 4.0.4 standard.
        /// </summary>
        [Description("4.0.4")]
        Standard404,

        /// <summary>
        /// The 5.1 standard.
        /// </summary>
        [Description("5.1")]
        Standard51,

        /// <summary>
        /// The 5.1.2 standard.
        /// </summary>
        [Description("5.1.2")]
        Standard512,

        /// <summary>
        /// The 5.1.4 standard.
        /// </summary>
        [Description("5.1.4")]
        Standard514,

        /// <summary>
        /// The 7.1 standard.
        /// </summary>
        [Description("7.1")]
        Standard71,

        /// <summary>
        /// The 7.1.2 standard.
        /// </summary>
        [Description("7.1.2")]
        Standard712,

        /// <summary>
        /// The 7.1.4 standard.
        /// </summary>
        [Description("7.1.4")]
        Standard714
    }

}
