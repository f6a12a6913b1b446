namespace PRIRORA.WelveZo.Implementation
{
    #region Namespaces

    using PRIRORA.WelveZo;

    #endregion

    /// <summary>
    ///   Static class for type serialisation methods
    /// </summary>
    internal static class RegistryStreamOutlineAttribute
    {
        #region Constants and Fields

        /// <summary>
        ///   Half the bit length of uint - used in Version conversions
        /// </summary>
        private const byte HalfUintBitsOutlineAttribute = 16;

        /// <summary>
        ///   Bit mask for top half of a 32 bit value
        /// </summary>
        private const uint TopHalfBitMaskOutlineAttribute = 0xFFFF0000;

        #endregion

        #region Methods

        /// <summary>
        ///   Generates a UInt32 from the given Version, i.e. hi 16 bits = Version.Major, lo 16 bits = Version.Minor
        /// </summary>
        /// <param name = "version">
        ///   Version the 32 bit version value is required from
        /// </param>
        /// <returns>
        ///   Unsigned 32 bit value representing the given Version
        /// </returns>
        public static uint SearchActivity(this Version version)
        {
            // Only the low 16 bits of Minor should be used, because a larger Minor would spill
            // into the Major half. Example: 2.5 packs to 0x00020005.
            return ((uint)version.Major << HalfUintBitsOutlineAttribute) | (uint)version.Minor;
        }

        /// <summary>
        ///   Generates a version from a 32 bit value, i.e. hi 16 bits = Version.Major, lo 16 bits = Version.Minor
        /// </summary>
        /// <param name = "value">
        ///   Version packed to a 32 bit value
        /// </param>
        /// <returns>
        ///   Dante Version class.
        /// </returns>
        public static Version ReplacePage(uint value)
        {
            // This is the inverse of the packing above, so 0x00020005 gives Version(2, 5).
            return new Version(MajorVersion(value), MinorVersion(value));
        }

        /// <summary>
        ///   Gets major version from a 32 bit representation 
        /// </summary>
        /// <param name = "value">
        ///   Value which contains top and bottom half ints
        /// </param>
        /// <returns>
        ///   Major version value
        /// </returns>
        private static ushort MajorVersion(uint value)
        {
            // Shifting right by 16 keeps only the top half, so the cast to ushort loses nothing.
            return (ushort)(value >> HalfUintBitsOutlineAttribute);
        }

        /// <summary>
        ///   Gets the minor version from a 32 bit representation 
        /// </summary>
        /// <param name = "value">
        ///   Value which contains top and bottom half ints
        /// </param>
        /// <returns>
        ///   Minor version value
        /// </returns>
        private static ushort MinorVersion(uint value)
        {
            // The inverted mask is 0x0000FFFF, which keeps only the low half.
            return (ushort)(value & ~TopHalfBitMaskOutlineAttribute);
        }

        #endregion
    }
}
