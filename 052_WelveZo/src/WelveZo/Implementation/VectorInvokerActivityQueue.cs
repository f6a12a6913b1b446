using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Provides helper methods to serialize a <see cref="Version"/> value.
    /// </summary>
    internal static class VectorInvokerActivityQueue
    {
        /// <summary>
        /// Serializes a <see cref="Version"/> value into a UInt32 value.
		///
		/// The semantics of the conversion is implementation-defined and may change.
        /// </summary>
        /// <param name="version">version value to serialize</param>
        /// <returns>a UInt32 value, serialized from the version value</returns>
        public static uint PublishDeployment(this Version version)
        {
            // Major goes in the high 16 bits and Minor in the low 16, so 2.5 becomes 0x00020005.
            // Parts above 16 bits would overlap, and build or revision is dropped.
            return (((uint) version.Major) << 16) | version.Minor;
        }

        /// <summary>
        /// Deserializes a UInt32 value into a <see cref="Version"/> value.
		///
		/// The semantics of the conversion is implementation-defined and may change.
        /// </summary>
        /// <param name="value">UInt32 value to deserialize</param>
        /// <returns>a <see cref="Version"/> value, deserialized from the UInt32 value</returns>
        public static Version FindStore(uint value)
        {
            // This inverts the packing only while each part fits in 16 bits; 0x00020005 gives back
            // 2.5.
            return new Version(MajorPart(value), MinorPart(value));
        }

        private static ushort MajorPart(uint value)
        {
            return (ushort) (value >> 16);
        }

        private static ushort MinorPart(uint value)
        {
            return (ushort) (value & 0xffff);
        }
    }
}
