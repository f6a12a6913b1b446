/*
 * Encodes an Owner as 32-bit words in a fixed order and decodes it by reading the same order from
 * one shared enumerator: two id words (high, then low), eight name words, then the level words.
 * WordCount 11 covers the 2 id words and 8 name words and leaves 1 word for the level. DomainCodec
 * is a separate three-word helper for Domain that also adds to a caller-held count of words read.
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
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	static class DomainCodec
	{
		public const ushort WordCount = 3;

		public static IEnumerable<uint> Encode(Domain domain)
		{
			yield return (uint)domain.Id;
			yield return domain.Index;
			yield return domain.Tier;
		}

		public static Domain Decode(IEnumerator<uint> words, ref uint wordsRead)
		{
			var retval = words.Take(WordCount);
			// The count grows by 3 on each call, so the caller can sum several decodes into one
			// total.
			wordsRead += WordCount;
			return Domain.Build((DomainId)retval[0], retval[1], retval[2]);
		}
	}

	static class OwnerIdCodec
	{
		/// <summary>
		/// 8 bytes divided by 4 gives 2 words.
		/// </summary>
		public const ushort WordCount = sizeof(ulong) / sizeof(uint);

		public static IEnumerable<uint> Encode(OwnerId ownerId)
		{
			yield return HighWord(ownerId);
			yield return LowWord(ownerId);
		}

		static uint HighWord(OwnerId ownerId)
		{
			return (uint)(ownerId.Value >> 32);
		}

		static uint LowWord(OwnerId ownerId)
		{
			return (uint)ownerId.Value;
		}

		public static OwnerId Decode(IEnumerator<uint> words)
		{
			var retval = words.Take(WordCount);
			return Combine(retval[0], retval[1]);
		}

		public static OwnerId Combine(uint highWord, uint lowWord)
		{
			// An all-zero pair yields OwnerId.None instead of a new OwnerId built from the value
			// zero.
			if(highWord == 0 && lowWord == 0)
			{
				return OwnerId.None;
			}
			// For example, high 0x1 and low 0x2 give 0x100000002.
			return new OwnerId(((ulong)highWord << 32) | lowWord);
		}
	}

	static class OwnerNameCodec
	{
		public const ushort WordCount = 8;

		public static IEnumerable<uint> Encode(OwnerName ownerName)
		{
			return AddinEditor.ReplaceControl(ownerName.AsciiBytes.AsEnumerable().GetEnumerator(), WordCount);
		}

		public static OwnerName Decode(IEnumerator<uint> words, out byte[] nameBytes)
		{
			// nameBytes is set even when the name is invalid, so the caller can log the raw bytes.
			nameBytes = AddinEditor.LoadCondition(words.Take(WordCount)).ToArray();
			if (!OwnerName.BytesDefineValidName(nameBytes))
			{
				return null;
			}
			return new OwnerName(nameBytes);
		}
	}

	[TypeAttribute(typeof(Owner), false)]
	[Export(typeof(TypeCodec))]
	internal sealed class OwnerTypeCodec : TypeCodec
	{
		const ushort WordCount = 11;

		static readonly TraceSource traceSource = new SeverityTraceSource(
			"WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

		public OwnerTypeCodec()
		{
		}

		public override IEnumerable<uint> Encode(object obj)
		{
			var owner = obj as Owner;
			// A null or non-Owner argument throws.
			if(owner == null)
			{
				throw new InvalidOperationException();
			}

			return Enumerables.Flatten(
				OwnerIdCodec.Encode(owner.Id),
				OwnerNameCodec.Encode(owner.Name),
				DeploymentTable.DisconnectNetwork(owner.Level))
				.ToArray();
		}

		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
		{
			// Only the total is checked against maxWords.
			if (maxWords < WordCount)
			{
				throw new InvalidOperationException("Insufficient words to decode a " + typeof(Owner));
			}
			byte[] nameBytes;
			// These three reads must stay in this order, because each one takes the next words
			// from the same enumerator.
			var ownerId = OwnerIdCodec.Decode(words);
			var ownerName = OwnerNameCodec.Decode(words, out nameBytes);
			var ownerLevel = DeploymentTable.ReplaceControl(words);
			// On an invalid name the output is null, but WordCount is still returned, so the
			// caller moves past all 11 words. The log shows the name bytes up to the first zero.
			if (ownerName == null)
			{
				output = null;
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to decode valid owner name from {0}.", nameBytes.TakeWhile(x => x != 0).AsString(false, false, " "));
			}
			else
			{
				output = new Owner(ownerId, ownerName, ownerLevel);
			}
			return WordCount;
		}
	}
}
