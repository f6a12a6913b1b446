/*
 * Converts an Owner to and from a flat run of 32-bit words: two for the owner ID, eight for the
 * name and one for the level, in that order, through the three helper encoders. Decode checks the
 * word budget first, then consumes and reports eleven words even when the name is invalid and the
 * output is null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// A type codec for owners.
    /// </summary>
    [Type(typeof(Owner))]
    sealed class DatabaseEditorDatabaseEditor : TypeCodec
    {
        /// <summary>
        /// 2 + 1 + 8 = 11 words; the sum's order differs from the wire order, which is ID, name,
        /// level.
        /// </summary>
        const ushort FixedLength = TextFileDictionary.WordCount + ControlFactory.WordCount + MemorySetDatabaseEditor.WordCount;

        static readonly TraceSource Tracer = new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public override IEnumerable<uint> Encode(object obj)
        {
            var owner = obj as Owner;
            if (owner == null) {
                throw new InvalidOperationException();
            }

            return new [] 
            {
                TextFileDictionary.Encode(owner.Id),
                MemorySetDatabaseEditor.Encode(owner.Name),
                ControlFactory.Encode(owner.Level),
            }.Flatten().ToArray();
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (maxWords < FixedLength) {
                throw new InvalidOperationException("Insufficient words to decode a " + typeof(Owner));
            }
            var id = TextFileDictionary.GetOwnerIdFromEncoding(words);

            byte [] bytes;
            var _name = MemorySetDatabaseEditor.GetOwnerName(words, out bytes);
            // The level is read before the name is checked, so all eleven words are consumed and
            // the next value stays aligned.
            var level = ControlFactory.Build(words);
            if (_name == null) {
                output = null;

                Tracer.TraceEvent(TraceEventType.Warning, 0, 
                    "Failed to decode valid owner name from {0}.", bytes.TakeWhile(b => b != 0).AsString(false, false, " "));
            }
            else {
                output = new Owner(id, _name, level);
            }

            return FixedLength;
        }
    }
}
