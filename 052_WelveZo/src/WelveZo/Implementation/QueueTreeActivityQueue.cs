using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Codec for the Void type.
	///
	/// The "Void" type has no value, so this codec encodes a single zero word
	/// and decodes a zero value.
    /// </summary>
    [PRIRORA.WelveZo.Type(typeof(void))]
    internal sealed class QueueTreeActivityQueue : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // A single zero word is always written, so a void value still takes one word on the
            // wire.
            yield return 0;
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            // The single word written by the encoder is read, so the reader stays aligned with
            // the values that follow.
            reader.ReadUInt32();
            return 0;
        }
    }
}
