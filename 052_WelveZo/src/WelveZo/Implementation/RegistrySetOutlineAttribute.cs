namespace PRIRORA.WelveZo.Implementation
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.IO;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    ///   Float type encoding class.
    /// </summary>
    [TypeAttribute(typeof(float))]

    internal sealed class RegistrySetOutlineAttribute : TypeCodec
    {
        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the RegistrySetOutlineAttribute class.
        /// </summary>
        public RegistrySetOutlineAttribute()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Encodes the float.
        /// </summary>
        /// <param name="obj">
        /// The encode type.
        /// </param>
        /// <returns>
        /// Returns IEnumerable encoded stream.
        /// </returns>
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is float);
            // The IEEE-754 bit pattern is reinterpreted as a uint without any numeric conversion.
            // Both calls use the host byte order, so the word carries the raw float bits.
            var buffer = BitConverter.GetBytes((float)obj);
            // Example: 1.0f becomes 0x3F800000, and the word writer then puts it on the wire
            // big-endian.
            yield return BitConverter.ToUInt32(buffer, 0);
        }

        /// <summary>
        /// Decodes the float.
        /// </summary>
        /// <param name="reader">
        /// The decode reader.
        /// </param>
        /// <param name="maxWords">
        /// The maximum words.
        /// </param>
        /// <returns>
        /// The decoded object.
        /// </returns>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode float");
            // This reverses Encode. The word is read big-endian and its bits are reinterpreted as
            // a float, so NaN and infinity values round-trip.
            var buffer = BitConverter.GetBytes(reader.ReadUInt32BigEndian());
            return BitConverter.ToSingle(buffer, 0);
        }

        #endregion
    }
}
