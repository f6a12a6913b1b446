/*
 * Converts an Owner to and from a fixed-length run of 32-bit words. Encode joins the word streams
 * for the id, the name and the level, in that order. Decode reads those three parts back, in the
 * same order, from one shared enumerator. It always reports eleven words consumed, so the caller
 * stays aligned even when the name cannot be decoded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Encodes an <see cref="Owner" />.
    /// </summary>
    [TypeAttribute(typeof(Owner), false)]
    [Export(typeof(TypeCodec))]
    internal sealed class BitmapQueue : TypeCodec
    {
        /// <summary>
        /// Number of words an encoded form in an extension will take up
        /// </summary>
        private const ushort ExactEncodedSize = 11;

        static readonly TraceSource Log = new SeverityTraceSource(
            "WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec", true);

        /// <summary>
        /// The id, name and level parts must stay in the same order as the reads in Decode, or the
        /// decoded fields would shift into each other.
        /// </summary>
        public override IEnumerable<uint> Encode(object obj)
        {
            Owner owner = obj as Owner;
            if (owner == null)
            {
                // Anything other than an Owner, including null, fails here.
                throw new InvalidOperationException();
            }

            return Utils.FileTypeStubLoader.ConnectWindow<uint>(new[]
                {
                    NetworkProvider.TestStream(owner.Id),
                    IconSerializer.TestStream(owner.Name),
                    ResourceType.TestStream(owner.Level),
                }).ToArray();
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // Decoding needs the full fixed size, so a shorter remaining budget is refused before
            // any word is read.
            if (maxWords < ExactEncodedSize)
            {
                throw new InvalidOperationException(
                    "Insufficient words to decode a " + typeof(Owner));
            }

            byte[] nameBytes;

            // All three reads advance the same enumerator, so their order sets which words each
            // field gets; the name takes 8 words and the level 1.
            var id = NetworkProvider.UnregisterEditor(words);
            var name = IconSerializer.DetachBookmark(words, out nameBytes);
            var level = ResourceType.DetachBookmark(words);

            // On a bad name the output is null and the raw name bytes, cut at the first zero byte,
            // are logged instead.
            if (name == null)
            {
                output = null;
                Log.TraceEvent(TraceEventType.Warning, 0, "Failed to decode valid owner name from {0}.",
                    Utils.ProcessEventArgsStubLoader.DetachBookmark(nameBytes.TakeWhile(b => b != 0), false, false, " "));
            }
            else
            {
                output = new Owner(id, name, level);
            }

            // The fixed size is returned even when the output is null, so the caller still skips
            // past this owner's words.
            return ExactEncodedSize;
        }
    }
}
