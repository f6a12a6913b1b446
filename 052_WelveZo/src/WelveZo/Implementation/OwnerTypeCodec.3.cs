/*
 * Serializes an Owner as its id words, then eight name words, then one level word, and decodes
 * them in that same order from one shared enumerator. Decode always reports a fixed eleven-word
 * size, so the caller moves past a whole record whether or not the name turned out valid. An
 * invalid name produces null output and a warning instead of an exception.
 */
namespace PRIRORA.WelveZo.Implementation {
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    [TypeAttribute(typeof(Owner))]
    internal sealed class OwnerTypeCodec : TypeCodec {
        private const ushort NumWords = 11;

        private static readonly TraceSource Trace = new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public override IEnumerable<uint> Encode(object obj) {
            // A null argument or one that is not an Owner throws InvalidOperationException instead
            // of being encoded.
            Owner owner = obj as Owner;
            if (owner == null)
                throw new InvalidOperationException();

            return Enumerables.Flatten(new IEnumerable<uint>[] { ReferenceSettingsMethodTree.PublishLine(owner.Id), OwnerNameWords.Encode(owner.Name), OwnerLevelWords.Encode(owner.Level) }).ToArray();
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
            // This check runs before any word is read, so a short buffer throws instead of
            // consuming part of a record.
            if (maxWords < NumWords)
                throw new InvalidOperationException("Insufficient words to decode a " + typeof(Owner));

            byte[] nameBytes;
            // The helpers each consume words from the same enumerator, so this order must match
            // Encode.
            OwnerId id = ReferenceSettingsMethodTree.SelectDockingPane(words);
            OwnerName name = OwnerNameWords.Decode(words, out nameBytes);
            uint level = OwnerLevelWords.Decode(words);

            if (name == null) {
                output = null;
                // Logs the name bytes up to the first zero byte, separated by spaces.
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to decode valid owner name from {0}.", nameBytes.TakeWhile(k => k != 0).AsString(false, false, " "));
            } else {
                output = new Owner(id, name, level);
            }

            return NumWords;
        }
    }
}
