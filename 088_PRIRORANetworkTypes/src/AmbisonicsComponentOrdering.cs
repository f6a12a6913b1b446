namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics component ordering.
    /// </summary>
    public enum AmbisonicsComponentOrdering
    {
        /// <summary>
        /// The Furse-Malham ordering.
        /// </summary>
        [Description("FuMa")]
        FurseMalham = 0,

        /// <summary>
        /// The ambisonic channel number ordering.
        /// </summary>
        [Description("ACN")]
        AmbisonicChannelNumber
    }

}
