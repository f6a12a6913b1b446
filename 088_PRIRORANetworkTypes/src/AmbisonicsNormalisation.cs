namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;


    /// <summary>
    /// The ambisonics normalisation.
    /// </summary>
    public enum AmbisonicsNormalisation
    {
        /// <summary>
        /// The Furse-Malham normalisation.
        /// </summary>
        [Description("FuMa")]
        FurseMalham = 0,

        /// <summary>
        /// The normalised3D normalisation.
        /// </summary>
        [Description("N3D")]
        Normalised3D,

        /// <summary>
        /// The semi-normalised3D normalisation.
        /// </summary>
        [Description("SN3D")]
        SemiNormalised3D
    }

}
