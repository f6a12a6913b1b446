using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Packs a <see cref="Version"/> into a single word and back.
    /// </summary>
    internal static class VersionWordExtensions
    {
        /// <summary>
        /// Encodes the version with the major number in the upper and the minor number in the lower 16 bits.
        /// </summary>
        /// <param name="version">The version to encode.</param>
        /// <returns>The word representing <paramref name="version"/>.</returns>
        public static uint ToWord(this Version version)
        {
            // Major is shifted into the upper 16 bits and minor fills the lower 16: version 2.5
            // gives 0x00020005. A minor above 0xFFFF would overlap the major bits.
            return (uint)version.Major << 16 | version.Minor;
        }

        /// <summary>
        /// Decodes a version from a word.
        /// </summary>
        /// <param name="word">The word holding the major number in its upper and the minor number in its lower 16 bits.</param>
        /// <returns>The decoded version.</returns>
        public static Version FromWord(uint word)
        {
            return new Version(MajorFromWord(word), MinorFromWord(word));
        }

        static ushort MajorFromWord(uint word)
        {
            // Round-trips only for parts up to 0xFFFF, since each half holds 16 bits.
            return (ushort)(word >> 16);
        }

        static ushort MinorFromWord(uint word)
        {
            return (ushort)(word & 0xFFFFu);
        }
    }
}
