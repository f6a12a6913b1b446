/*
 * Streams an Owner as the id words, then the name words, then one level word, chaining the field
 * codecs in that fixed order; Decode reads them back in the same order and returns null instead of
 * an Owner when the name bytes are not valid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Streaming = PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	[Type(typeof(Owner))]
	sealed class OwnerTypeCodec : Streaming.TypeCodec
	{
		static readonly TraceSource logger = new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");
		/// <summary>
		/// 2 + 8 + 1 gives 11 words, and Decode rejects any smaller budget before it reads
		/// anything.
		/// </summary>
		const ushort MinimumWords = OwnerIdCodec.SizeInWords + OwnerNameCodec.SizeInWords + OwnerLevelCodec.SizeInWords;

		public override IEnumerable<uint> Encode(object obj)
		{
			var owner = obj as Owner;

            if (owner == null)
            {
                throw new InvalidOperationException();
            }

			// ToArray runs the field codecs' iterators at once, so their null assertions fire here
			// and not when a caller later enumerates the words.
			return Enumerables.Flatten
				(
					OwnerIdCodec.Encode(owner.Id),
					OwnerNameCodec.Encode(owner.Name),
					OwnerLevelCodec.Encode(owner.Level)
				).ToArray();
		}

		public override object Decode(BinaryReader reader, uint maxWords)
		{
			PriroraAssert.Assert(reader != null);

			if (maxWords < MinimumWords)
			{
				throw new InvalidOperationException($"Insufficient words to decode a {typeof(Owner)}");
			}
				
			var id = OwnerIdCodec.Decode(reader);
			OwnerName name;
			byte[] bytes;
			name = OwnerNameCodec.Decode(reader, out bytes);
			// The level is read even when the name is invalid, so the reader always moves past all
			// eleven words.
			uint tier = OwnerLevelCodec.Decode(reader);
			if (name == null)
            {
				// Only the bytes before the first zero byte are logged.
				logger.TraceEvent(TraceEventType.Warning, 0, "Failed to decode valid owner name from {0}.", bytes.TakeWhile(b => b != 0).AsString());
                return null;
            }

			return new Owner(id, name, tier);
		}
    }
}
