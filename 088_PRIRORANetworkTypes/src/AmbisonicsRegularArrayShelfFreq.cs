namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics regular array shelf freq.
    /// </summary>
    public enum AmbisonicsRegularArrayShelfFreq
    {
        /// <summary>
        /// The centre 400 Hz.
        /// </summary>
        [Description("400Hz")]
        Centre400Hz = 0,

        /// <summary>
        /// The centre 500 Hz.
        /// </summary>
        [Description("500Hz")]
        Centre500Hz,

        /// <summary>
        /// The centre 600 Hz.
        /// </summary>
        [Description("600Hz")]
        Centre600Hz,

        /// <summary>
        /// The centre 700 Hz.
        /// </summary>
        [Description("700Hz")]
        Centre700Hz
    }

}
