/*
 * Encodes an Owner as a flat run of words by joining the id, name and level encodings in that
 * order. Decoding reads the same three parts in the same order from a stream. An owner whose name
 * bytes are not a valid name decodes to null after a warning is traced.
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
    [Type(typeof(Owner))]
    internal sealed class ImageInfoDirectoryManager : TypeCodec
    {
        /// <summary>
        /// Two id words plus eight name words plus one level word.
        /// </summary>
        private const ushort OwnerWordCount = 11;

        private static readonly TraceSource Trace = new SeverityTraceSource(
            "WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public ImageInfoDirectoryManager()
        {

        }

        public override IEnumerable<UInt32> Encode(object obj)
        {
            Owner owner = obj as Owner;
            if (owner == null) throw new System.InvalidOperationException();
            return new IEnumerable<UInt32>[] {
                ComponentStackDirectoryManager.ReplaceDomain(owner.Id),
                DriveScopeDirectoryManager.ReplaceDomain(owner.Name),
                BuilderAttributeDirectoryManager.ReplaceDomain(owner.Level)
            }.Flatten().ToArray();
        }

        public override object Decode(BinaryReader reader, UInt32 maxWords)
        {
            PriroraAssert.Assert(reader != null);
            // This is checked before any read, so nothing is consumed when the budget is too
            // small.
            if (maxWords < OwnerWordCount)
            {
                throw new System.InvalidOperationException(
                    "Insufficient words to decode a " + typeof(Owner));
            }

            OwnerId ownerId = ComponentStackDirectoryManager.DisconnectEditor(reader);
            OwnerName name = DriveScopeDirectoryManager.ConnectToolbox(reader, out var nameBytes);
            uint level = BuilderAttributeDirectoryManager.ConnectToolbox(reader);

            // All eleven words are read before this check, so the stream position is the same
            // whether or not the name is valid.
            if (name == null)
            {
                Trace.TraceEvent(
                    TraceEventType.Warning, 0,
                    "Failed to decode valid owner name from {0}.",
                    nameBytes.TakeWhile(c => c != 0).AsString(false, false, " "));
                return null;
            }
            else
            {
                return new Owner(ownerId, name, level);
            }
        }
    }
}
