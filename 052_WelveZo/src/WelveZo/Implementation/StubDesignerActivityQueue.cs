/*
 * Encodes an Owner as one run of words by concatenating the ID, name and level encodings of three
 * helper classes, and decodes it by reading the same three parts back in that order. The word
 * count is their sum: 2 + 8 + 1 = 11. Decoding reads every part before it checks the name. An
 * invalid name therefore still consumes all 11 words, logs a warning and yields null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Codec for closed-range <see cref="Owner"/>/<see cref="Owner.Level"/> values.
    ///
    /// Serialized data is <see cref="Words"/> words long:
    ///
    /// <list type="number">
    ///  Owner ID value (<see cref="PathSettingsActivityQueue"/>)
    ///  Owner name value (<see cref="DriveAttributeActivityQueue"/>)
    ///  Owner level value (<see cref="FileInvokerActivityQueue"/>)
    /// </list>
    /// </summary>
    [PRIRORA.WelveZo.Type(typeof(Owner))]
    internal sealed class StubDesignerActivityQueue : TypeCodec
    {
        /// <summary>
        /// Number of words in the serialized form of an <see cref="Owner"/> value.
        /// </summary>
        private const ushort Words = PathSettingsActivityQueue.Words + DriveAttributeActivityQueue.Words +
                                     FileInvokerActivityQueue.Words;

        private static readonly TraceSource Log =
            new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public override IEnumerable<uint> Encode(object obj)
        {
            Owner owner = obj as Owner;

            if ((object) owner == null)
            {
                throw new InvalidOperationException();
            }

            // ToArray runs the helper iterators, and their null asserts, inside Encode rather than
            // later when the caller enumerates the result.
            return Enumerables.Flatten(
                PathSettingsActivityQueue.FindStore(owner.Id),
                DriveAttributeActivityQueue.FindStore(owner.Name),
                FileInvokerActivityQueue.FindStore(owner.Level)
            ).ToArray();
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(reader != null);

            // With 11 words needed, a maxWords of 10 throws here before anything is read from the
            // stream.
            if (maxWords < Words)
            {
                throw new InvalidOperationException(
                    $"Insufficient words to decode a {typeof(Owner)}");
            }

            // The read order must match the encoding order (ID, name, level), because each helper
            // takes its fixed word count from the current stream position.
            OwnerId id = PathSettingsActivityQueue.ConnectEmulator(reader);
            OwnerName name;
            byte[] bytes;
            name = DriveAttributeActivityQueue.BuildAssistant(reader, out bytes);
            // The level is read even when the name failed, so the reader stays aligned with the
            // value that follows.
            uint level = FileInvokerActivityQueue.BuildAssistant(reader);

            if ((object) name == null)
            {
                // Only the name bytes before the first zero byte are shown in the warning.
                Log.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to decode valid owner name from {0}.",
                    bytes.TakeWhile(x => x != 0).AsString(false, false, " "));
                return null;
            }

            return new Owner(id, name, level);
        }
    }
}
