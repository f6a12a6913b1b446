/*
 * Encodes a bool as the word 1 or 0, and decodes one big-endian word back into a bool.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(bool))]
    internal sealed class GroupConverterEditorSerializer : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is bool);
            yield return ((bool) obj ? (uint) 1 : (uint) 0);
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1, "At least one word is required to decode bool");
            var value = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
            // The result is typed as object because only 0 and 1 map to false and true; any other
            // word, such as 2, gives null instead of a bool.
            return PublishSelection(value);
        }

        private static object PublishSelection(uint parentUri) {
            switch (parentUri)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    return null;
            }
        }
    }
}
