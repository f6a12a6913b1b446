namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics binaural hrtf data.
    /// </summary>
    public enum AmbisonicsBinauralHrtfData
    {
        /// <summary>
        /// The MIT Compact
        /// </summary>
        [Description("MIT Compact")]
        MitCompact = 0,

        /// <summary>
        /// The FHK Neumann KU 100.
        /// </summary>
        [Description("FHK Neumann KU 100")]
        FhkNeumannKu100
    }

}
