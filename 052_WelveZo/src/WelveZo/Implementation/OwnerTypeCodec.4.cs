/*
 * Encodes an Owner as its id, name and level words in that order, and decodes that same layout by
 * passing one shared enumerator through the three field codecs. Decode checks the word budget
 * first and yields a null output when the name is invalid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
    /// Encoder for the Owner information.
    /// </summary>
    [TypeAttribute(typeof (Owner))]
    internal sealed class OwnerTypeCodec : TypeCodec
    {
        /// <summary>
        /// 2 id words + 8 name words + 1 level word = 11 words per owner.
        /// </summary>
        private const UInt16 WordCount = OwnerIdCodec.WordCount + OwnerNameCodec.WordCount + OwnerLevelCodec.WordCount;
        private static readonly TraceSource Trace = new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public OwnerTypeCodec() { }

        public override IEnumerable<UInt32> Encode(object obj)
        {
            var owner = obj as Owner;
            // A null argument or any object that is not an Owner throws here.
            if (owner == null) throw new InvalidOperationException();

            return Enumerables.Flatten(
                OwnerIdCodec.Encode(owner.Id), 
                OwnerNameCodec.Encode(owner.Name),
                OwnerLevelCodec.Encode(owner.Level)).ToArray();
        }
        
        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out object output)
        {
	        // With maxWords at 10 this throws before any word is read.
	        if (maxWords < WordCount) throw new InvalidOperationException("Insufficient words to decode a " + typeof(Owner));
            byte[] nameBytes;
	        // The reads must follow Encode's order, since each codec takes its words from the same
	        // enumerator.
	        var id = OwnerIdCodec.Decode(words);
	        var name = OwnerNameCodec.Decode(words, out nameBytes);
	        var level = OwnerLevelCodec.Decode(words);

	        // An invalid name still consumes all eleven words, so the stream stays aligned for
	        // what follows.
	        if (name == null)
	        {
		        output = null;
                // Only the bytes before the first zero byte are logged.
                Trace.TraceEvent(TraceEventType.Warning, 0, 
                    "Failed to decode valid owner name from {0}.", nameBytes.TakeWhile(b => b != 0).AsString(false, false, " "));
	        }
	        else output = new Owner(id, name, level);

	        // Eleven is returned on both paths, whether or not output is null.
	        return WordCount;
        }
    }
}
