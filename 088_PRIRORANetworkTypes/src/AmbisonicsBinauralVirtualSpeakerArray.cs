namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;

    /// <summary>
    /// The ambisonics binaural virtual speaker array.
    /// </summary>
    public enum AmbisonicsBinauralVirtualSpeakerArray
    {
        /// <summary>
        /// The two dim regular 4.
        /// </summary>
        [Description("Horizontal 4")]
        TwoDimRegular4 = 0,

        /// <summary>
        /// The two dim regular 8.
        /// </summary>
        [Description("Horizontal 8")]
        TwoDimRegular8,

        /// <summary>
        /// The two dim regular 12.
        /// </summary>
        [Description("Horizontal 12")]
        TwoDimRegular12,

        /// <summary>
        /// The two dim regular 24.
        /// </summary>
        [Description("Horizontal 24")]
        TwoDimRegular24,

        /// <summary>
        /// The three dim regular 6.
        /// </summary>
        [Description("3D 6 (Octahedron)")]
        ThreeDimRegular6,

        /// <summary>
        /// The three dim regular 8.
        /// </summary>
        [Description("3D 8 (Cube)")]
        ThreeDimRegular8,

        /// <summary>
        /// The three dim regular 12.
        /// </summary>
        [Description("3D 12 (Icosahedron)")]
        ThreeDimRegular12
    }
}
