/*
 * Turns an Owner into a flat sequence of words and reads one back. Both directions use the same
 * fixed order: the id words, then the eight name words from OwnerNameCodec, then the level words.
 */
namespace PRIRORA.WelveZo.Implementation {
    using System;
    using System.IO;
    using System.Linq;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    
    
    [TypeAttribute(typeof(Owner))]
    internal sealed class OwnerTypeCodec : TypeCodec {
        
        private const ushort EncodedWordCount = 11;
        
        public OwnerTypeCodec() {
        }

        private static readonly System.Diagnostics.TraceSource s_trace = new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public override System.Collections.Generic.IEnumerable<uint> Encode(object obj)
        {
            Owner owner = (obj as Owner);
            if ((owner == null))
            {
                // Any object that is not an Owner is rejected, and that includes null.
                throw new InvalidOperationException();
            }
            // ToArray runs the deferred name encoding now, so a short name fails here rather than
            // later, when the words are written.
            return Enumerables.Flatten(new System.Collections.Generic.IEnumerable<uint>[] {
                        AssistantAttributeDriveConverter.AddCommand(owner.Id),
                        OwnerNameCodec.Encode(owner.Name),
                        StubSetDriveConverter.AddCommand(owner.Level)}).ToArray();
        }
        
        /// <summary>
        /// Attempt to decode the next <see cref="Owner"/> encoded in the stream.
        /// </summary>
        public override object Decode(System.IO.BinaryReader reader, uint maxWords) {
            OwnerId ownerId;
            OwnerName name;
            byte[] nameBytes;
            uint level;
            PriroraAssert.Assert((reader != null));
            // The check uses 11 words, the same value as EncodedWordCount, and runs before any
            // bytes are read.
            if ((maxWords < 11)) {
                throw new InvalidOperationException(("Insufficient words to decode a " + typeof(Owner)));
            }
            ownerId = AssistantAttributeDriveConverter.SortVector(reader);
            name = OwnerNameCodec.Decode(reader, out nameBytes);
            // The level is read even when the name turned out to be invalid, so the reader is left
            // past the whole owner record.
            level = StubSetDriveConverter.CheckComponent(reader);
            if ((name == null)) {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to decode valid owner name from {0}.", new object[] {
                            Enumerable.TakeWhile(nameBytes, b => b != 0).AsString()});
                return null;
            }
            return new Owner(ownerId, name, level);
        }
    }
}
