namespace PRIRORA.WelveZo.Implementation
{
    #region Namespaces

    using System.Collections.Generic;
    using System.IO;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    ///   Int32 type encoding class.
    /// </summary>
    [TypeAttribute(typeof(int))]

    internal sealed class VectorOptionsOutlineAttribute : TypeCodec
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the VectorOptionsOutlineAttribute class.
        /// </summary>
        public VectorOptionsOutlineAttribute()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Encodes the Int32.
        /// </summary>
        /// <param name="obj">
        /// The encode type.
        /// </param>
        /// <returns>
        /// The encoded values.
        /// </returns>
        public override IEnumerable<uint> Encode(object obj)
        {
            // The cast reinterprets the two's-complement bits, so -1 becomes 0xFFFFFFFF. There is
            // no type check before the cast, so a non-int object throws InvalidCastException.
            yield return (uint)(int)obj;
        }

        /// <summary>
        /// Decodes the Int32.
        /// </summary>
        /// <param name="reader">
        /// The int32 decode reader.
        /// </param>
        /// <param name="maxWords">
        /// The maximum words.
        /// </param>
        /// <returns>
        /// The decoded object.
        /// </returns>
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode int");
            // The cast back to int restores negative values, so 0xFFFFFFFF gives -1.
            return (int)reader.ReadUInt32BigEndian();
        }

        #endregion
    }
}
