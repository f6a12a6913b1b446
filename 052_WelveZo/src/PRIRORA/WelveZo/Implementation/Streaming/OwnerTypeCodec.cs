/*
 * Encodes an Owner as eleven words (two for its ID, eight for its name and one for its level) and
 * decodes the same layout in the same order. Decode checks the word budget first, reads all three
 * parts, and reports eleven words consumed even when the name is invalid. In that case the output
 * is null and a warning is traced with the name bytes up to the first zero byte.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Facilitates encoding and decoding <see cref="Owner"/> objects.
    /// </summary>
    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(Owner))]
    internal sealed class OwnerTypeCodec : TypeCodec
    {
        private const ushort EncodedSize = 11;

        private static readonly TraceSource traceSource = new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public override IEnumerable<UInt32> Encode(object obj)
        {
            var owner = obj as Owner;
            if (owner == null)
            {
                throw new InvalidOperationException();
            }

            return Enumerable.ToArray(
                Enumerables.Flatten<UInt32>(
                    OwnerIdWords.Encode(owner.Id),
                    OwnerNameWords.Encode(owner.Name),
                    UInt32Words.Encode(owner.Level)));
        }

        public override uint Decode(IEnumerator<UInt32> words, uint maxWords, out object output)
        {
            // Fails before reading anything, so the enumerator stays where it was when fewer than
            // 11 words are allowed.
            if (maxWords < EncodedSize)
            {
                throw new InvalidOperationException(
                    $"Insufficient words to decode a {typeof(Owner)}");
            }

            byte[] nameBytes;
            var id = OwnerIdWords.Decode(words);
            var name = OwnerNameWords.Decode(words, out nameBytes);
            var level = UInt32Words.Decode(words);

            if (name == null)
            {
                output = null;
                traceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Failed to decode valid owner name from {0}.",
                    nameBytes.TakeWhile(b => b != 0).AsString(false, false, " "));
            }
            else
            {
                output = new Owner(id, name, level);
            }

            // Returning the fixed size keeps the caller's position in step with the words read,
            // whether or not an owner was built.
            return EncodedSize;
        }
    }
}
