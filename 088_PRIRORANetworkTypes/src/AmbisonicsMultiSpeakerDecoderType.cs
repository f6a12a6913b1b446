namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics multi speaker decoder type.
    /// </summary>
    public enum AmbisonicsMultiSpeakerDecoderType
    {
        /// <summary>
        /// The emigrator decoder type.
        /// </summary>
        [Description("Emigrator")]
        Emigrator = 0,

        /// <summary>
        /// The Decopro decoder type.
        /// </summary>
        [Description("Decopro")]
        Decopro,

        /// <summary>
        /// The Wigware decoder type.
        /// </summary>
        [Description("Wigware")]
        Wigware
    }

}
