/*
 * Converts values to and from sequences of 32-bit words, looked up either by CLR type or by a
 * ParameterId. TypeCodecLookup gathers every exported TypeCodec through MEF and indexes them by
 * EncodedType. It then maps each ParameterId enum entry whose TypeAttribute names a type with a
 * registered codec to that codec. The uint, void and Owner codecs are exported parts that the
 * lookup picks up. The static word helpers split compound values into fixed word counts, so the
 * Owner codec writes and reads id, name and level in one shared order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class TypeCodecLookup : ILooksUpTypeCodecs
    {
        /// <summary>
        /// Built with ToDictionary, so two codecs with the same EncodedType make construction
        /// throw.
        /// </summary>
        private readonly Dictionary<Type, TypeCodec> codecsByType;
        /// <summary>
        /// Holds only enum entries whose attribute type has a codec in codecsByType; any other
        /// entry is absent and resolves to null.
        /// </summary>
        private readonly Dictionary<ParameterId, TypeCodec> codecsByParameter;

        [ImportingConstructor]
        public TypeCodecLookup([ImportMany] IEnumerable<TypeCodec> codecs)
        {
            codecsByType = codecs.ToDictionary(
                codec => codec.EncodedType,
                codec => codec);
            // Must run after codecsByType is assigned, because PairWithCodec resolves each
            // attribute's type through GetTypeEncoder(Type).
            codecsByParameter = BuildParameterCodecs();
        }
        
        private Dictionary<ParameterId, TypeCodec> BuildParameterCodecs()
        {
            // Entries without a TypeAttribute are dropped first, then pairs whose type has no
            // codec, so no null codec is ever stored for a parameter.
            return AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
                .Where(entry => entry.Value != null)
                .Select(PairWithCodec)
                .Where(pair => pair.wordStream != null)
                .ToDictionary(pair => pair.id, pair => pair.wordStream);
        }

        /// <summary>
        /// Returns null rather than throwing when no codec is registered, so callers must check the
        /// result.
        /// </summary>
        public TypeCodec GetTypeEncoder(Type encodedType)
        {
            TypeCodec o;
            if (!codecsByType.TryGetValue(encodedType, out o))
                return null;
            return o;
        }

        /// <summary>
        /// Same null-on-miss rule as the lookup by type.
        /// </summary>
        public TypeCodec GetTypeEncoder(ParameterId parameterId)
        {
            TypeCodec o;
            if (!codecsByParameter.TryGetValue(parameterId, out o))
                return null;
            return o;
        }
        
        private NodeStack<ParameterId, TypeCodec> PairWithCodec(KeyValuePair<ParameterId, TypeAttribute> entry)
            => new NodeStack<ParameterId, TypeCodec>(entry.Key, GetTypeEncoder(entry.Value.Type));
    }

    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(uint))]
    internal sealed class UIntTypeCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // A boxed uint is unboxed directly, and a boxed int is unboxed as an int. A negative
            // int wraps, for example -1 becomes 0xFFFFFFFF.
            yield return obj is int ? (uint)(int)obj : (uint)obj;
        }

        /// <summary>
        /// Consumes exactly one word and reports 1; maxWords is not consulted, and an exhausted
        /// enumerator throws.
        /// </summary>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            if (!words.MoveNext())
                throw new InvalidOperationException();
            uint value = words.Current;
            output = value;
            return 1;
        }
    }

    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(void))]
    internal sealed class VoidTypeCodec : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // Void still occupies one word, matching Decode, which advances one word and reports
            // 1.
            yield return 0;
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // Output is a boxed int 0, not a uint, and the MoveNext result is ignored, so 1 is
            // reported even at the end of the stream.
            output = 0;
            words.MoveNext();
            return 1;
        }
    }
    
    internal static class DomainWords
    {
        /// <summary>
        /// Id, index and tier, one word each, in the order ToWords writes them.
        /// </summary>
        public const ushort WordCount = 1 + 1 + 1;

        public static IEnumerable<uint> ToWords(Domain domain)
        {
            yield return (uint)domain.Id;
            yield return domain.Index;
            yield return domain.Tier;
        }

        public static Domain FromWords(IEnumerator<uint> words, ref uint wordsRead)
        {
            uint[] values = words.Take(WordCount);
            // Adds to the caller's running count instead of returning a count, unlike the other
            // word helpers.
            wordsRead += WordCount;
            return Domain.Build(
                (DomainId)values[0],
                values[1],
                values[2]);
        }
    }

    internal static class OwnerIdWords
    {
        public const ushort WordCount = 1 + 1;

        public static IEnumerable<uint> ToWords(OwnerId ownerId)
        {
            // High half first: a value of 0x0000000500000007 writes 5, then 7.
            yield return HighWord(ownerId);
            yield return LowWord(ownerId);
        }

        private static uint HighWord(OwnerId ownerId) => (uint)(ownerId.Value >> 32);
        private static uint LowWord(OwnerId ownerId) => (uint)ownerId.Value;

        public static OwnerId FromWords(IEnumerator<uint> words)
        {
            uint[] values = words.Take(WordCount);
            return FromHalves(values[0], values[1]);
        }

        public static OwnerId FromHalves(uint high, uint low)
        {
            // Two zero words decode to OwnerId.None rather than to an id built from 0.
            if (high == 0 && low == 0)
                return OwnerId.None;
            return new OwnerId(((ulong)high << 32) | low);
        }
    }

    internal static class LevelWords
    {
        public const ushort WordCount = 1;

        public static IEnumerable<uint> ToWords(uint level)
        {
            yield return level;
        }

        public static uint FromWords(IEnumerator<uint> words) => words.Take(WordCount)[0];
    }

    internal static class OwnerNameWords
    {
        /// <summary>
        /// The name takes eight words in the owner layout.
        /// </summary>
        public const ushort WordCount = 2 + 2 + 2 + 2;

        public static IEnumerable<uint> ToWords(OwnerName name)
        {
            return IconDictionary.LoadEditor(name.AsciiBytes.AsEnumerable().GetEnumerator(), WordCount);
        }

        public static OwnerName FromWords(IEnumerator<uint> words, out byte[] nameBytes)
        {
            // nameBytes is assigned before validation, so the caller can still log the raw bytes
            // when null is returned.
            nameBytes = IconDictionary.CopyResource(words.Take(WordCount)).ToArray();
            if (!OwnerName.BytesDefineValidName(nameBytes))
                return null;
            return new OwnerName(nameBytes);
        }
    }

    [Export(typeof(TypeCodec))]
    [TypeAttribute(typeof(Owner))]
    internal sealed class OwnerTypeCodec : TypeCodec
    {
        /// <summary>
        /// 2 + 8 + 1 = 11 words per owner.
        /// </summary>
        private const ushort WordCount = OwnerIdWords.WordCount + OwnerNameWords.WordCount + LevelWords.WordCount;

        private static readonly System.Diagnostics.TraceSource trace
            = new PRIRORA.Severity.SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");

        public override IEnumerable<uint> Encode(object obj)
        {
            Owner owner = obj as Owner;
            if (owner == null)
                throw new InvalidOperationException();
            // The order id, name, level must match the read order in Decode; ToArray evaluates all
            // three parts before returning.
            return Enumerables.Flatten(
                OwnerIdWords.ToWords(owner.Id),
                OwnerNameWords.ToWords(owner.Name),
                LevelWords.ToWords(owner.Level))
                .ToArray();
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // Checked before any read, so a short stream fails without consuming words.
            if (maxWords < WordCount)
                throw new InvalidOperationException(
                    "Insufficient words to decode a " + typeof(Owner));
            byte[] nameBytes;
            OwnerId id = OwnerIdWords.FromWords(words);
            OwnerName name = OwnerNameWords.FromWords(words, out nameBytes);
            uint level = LevelWords.FromWords(words);
            // All 11 words have been read even when the name is invalid, so the enumerator is left
            // at the next value; output is null, and only the bytes before the first zero are
            // logged.
            if (name == null)
            {
                output = null;
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "Failed to decode valid owner name from {0}.",
                    nameBytes.TakeWhile(
                        value => value != 0).AsString(false, false, " "));
            }
            else
            {
                output = new Owner(id, name, level);
            }
            // Reports 11 in both outcomes, so the caller advances by the same amount either way.
            return WordCount;
        }
    }
}
