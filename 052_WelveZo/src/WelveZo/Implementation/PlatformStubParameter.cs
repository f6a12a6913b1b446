/*
 * Maps parameter identifiers and CLR types to codecs that turn a value into 32-bit words and read
 * those words back as big-endian values. A singleton registry is built lazily on first use and
 * holds two lookup tables. The first is keyed by each codec's encoded type and comes from a fixed
 * list of codec instances. The second is keyed by ParameterId: each enum entry's TypeAttribute
 * names a type, and that type is resolved through the first table. Two immutable pair classes with
 * value equality carry the results, and a static helper folds a word sequence into a 32-bit
 * checksum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Immutable pair whose equality, hash and text form all depend on both fields.
    /// </summary>
    internal sealed class PageDictionaryActivityQueue<T0, T1> 
    {
        public T0 deviceName
        {
            get
            {
                return queryHeader;
            }
        }

        public T1 deviceId
        {
            get
            {
                return currentKeywords;
            }
        }
        
        [DebuggerHidden]
        public PageDictionaryActivityQueue(T0 queryHeader, T1 currentKeywords)
        {
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }
        
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Because the class is sealed, only an object of the same closed generic type can
            // match, and null or any other type compares unequal.
            PageDictionaryActivityQueue<T0, T1> j = value as PageDictionaryActivityQueue<T0, T1>;
            return j != null && EqualityComparer<T0>.Default.Equals(queryHeader, j.queryHeader) && EqualityComparer<T1>.Default.Equals(currentKeywords, j.currentKeywords);
        }
        
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Seeds with a fixed constant, then folds in each field's default-comparer hash with a
            // multiplier, so equal pairs always produce equal hashes.
            return (unchecked(-129746364 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(currentKeywords);
        }
        
        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces are literal braces, so fields "a" and 3 format as "{ deviceName =
            // a, deviceId = 3 }", and a null field formats as empty text.
            string l = "{{ deviceName = {0}, deviceId = {1} }}";
            object[] m = new object[2];
            object[] n = m;
            int o = 0;
            T0 j = queryHeader;
            n[o] = (j != null) ? j.ToString() : null;
            object[] q = m;
            int r = 1;
            T1 k = currentKeywords;
            q[r] = (k != null) ? k.ToString() : null;
            return string.Format(null, l, m);
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;
    }

    /// <summary>
    /// Same shape as the pair above; ConnectEmulator uses it to carry a ParameterId together with
    /// its resolved codec, which may be null.
    /// </summary>
    internal sealed class TemplateStackActivityQueue<T0, T1> 
    {
        public T0 id
        {
            get
            {
                return queryHeader;
            }
        }

        public T1 wordStream
        {
            get
            {
                return currentKeywords;
            }
        }
        
        [DebuggerHidden]
        public TemplateStackActivityQueue(T0 queryHeader, T1 currentKeywords)
        {
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }
        
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            TemplateStackActivityQueue<T0, T1> j = value as TemplateStackActivityQueue<T0, T1>;
            return j != null && EqualityComparer<T0>.Default.Equals(queryHeader, j.queryHeader) && EqualityComparer<T1>.Default.Equals(currentKeywords, j.currentKeywords);
        }
        
        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-2020876253 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(queryHeader)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(currentKeywords);
        }
        
        [DebuggerHidden]
        public override string ToString()
        {
            string l = "{{ id = {0}, wordStream = {1} }}";
            object[] m = new object[2];
            object[] n = m;
            int o = 0;
            T0 j = queryHeader;
            n[o] = (j != null) ? j.ToString() : null;
            object[] q = m;
            int r = 1;
            T1 k = currentKeywords;
            q[r] = (k != null) ? k.ToString() : null;
            return string.Format(null, l, m);
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;
    }

    internal sealed class TreeNodeActivityQueue
    {
        /// <summary>
        /// The first access runs the private constructor through Lazy, whose default mode builds
        /// the instance only once even if several threads race.
        /// </summary>
        public static TreeNodeActivityQueue FreeCondition
        {
            get
            {
                return queryHeader.Value;
            }
        }

        private TreeNodeActivityQueue()
        {
            TypeCodec[] j = new TypeCodec[]
            {
                new DeploymentTokenActivityQueue(),
                new LineManagerActivityQueue(),
                new ConditionInvokerActivityQueue(),
                new ColourTypeCodec(),
                new DirectoryQueueActivityQueue(),
                new PartitionContextActivityQueue(),
                new StubDesignerActivityQueue(),
                new ContextEditorActivityQueue(),
                new QueueTreeActivityQueue()
            };
            // ToDictionary throws if two codecs report the same EncodedType, so each type may have
            // only one codec in this list.
            currentKeywords = j.ToDictionary((TypeCodec l) => l.EncodedType, (TypeCodec l) => l);
            // Must run after the type table is filled, because ChangeVector resolves each
            // attribute's type through JoinCommand(Type), which reads currentKeywords.
            firstUserData = ConnectEmulator();
        }

        private Dictionary<ParameterId, TypeCodec> ConnectEmulator()
        {
            // Entries with no TypeAttribute are dropped first, and entries whose type has no
            // registered codec are dropped after resolution. Those parameters are missing from the
            // table and JoinCommand returns null for them.
            return (from l in AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
                    where l.Value != null
                    select l)
                .Select(ChangeVector)
                .Where((TemplateStackActivityQueue<ParameterId, TypeCodec> m) => m.wordStream != null)
                .ToDictionary((TemplateStackActivityQueue<ParameterId, TypeCodec> m) => m.id, (TemplateStackActivityQueue<ParameterId, TypeCodec> m) => m.wordStream);
        }
        
        /// <summary>
        /// Matches the exact Type key only, so a base class or interface of a registered type finds
        /// no codec and returns null.
        /// </summary>
        public TypeCodec JoinCommand(Type queryHeader)
        {
            TypeCodec result;
            if (!currentKeywords.TryGetValue(queryHeader, out result))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Returns null for any parameter dropped while the table was built, as well as for unknown
        /// ones.
        /// </summary>
        public TypeCodec JoinCommand(ParameterId queryHeader)
        {
            TypeCodec result;
            if (!firstUserData.TryGetValue(queryHeader, out result))
            {
                return null;
            }
            return result;
        }
        
        private TemplateStackActivityQueue<ParameterId, TypeCodec> ChangeVector(KeyValuePair<ParameterId, TypeAttribute> queryHeader)
        {
            // For an enum entry whose attribute names typeof(bool), this pairs the entry's key
            // with the bool codec. For an unregistered type, the codec is null.
            return new TemplateStackActivityQueue<ParameterId, TypeCodec>(queryHeader.Key, JoinCommand(queryHeader.Value.Type));
        }

        private static readonly Lazy<TreeNodeActivityQueue> queryHeader = new Lazy<TreeNodeActivityQueue>(() => new TreeNodeActivityQueue());
        
        private readonly Dictionary<Type, TypeCodec> currentKeywords;

        private readonly Dictionary<ParameterId, TypeCodec> firstUserData;
    }
    
    [TypeAttribute(typeof(AnalogueInputMode))]
    internal sealed class DeploymentTokenActivityQueue : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // Only the type is asserted. The enum value goes out as one word holding its
            // underlying int.
            PriroraAssert.Assert(obj is AnalogueInputMode);
            AnalogueInputMode mode = (AnalogueInputMode)obj;
            yield return (uint)(int)mode;
            yield break;
        }
        
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            // Checks that a word is available, then reads exactly one word whatever maxWords is.
            PriroraAssert.Assert(maxWords >= 1U, "At least one word is required to decode " + typeof(AnalogueInputMode));
            return (AnalogueInputMode)(int)BinaryReaderHelpers.ReadUInt32BigEndian(reader);
        }
    }
    
    [TypeAttribute(typeof(bool))]
    internal sealed class LineManagerActivityQueue : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is bool);
            // true is written as 1 and false as 0.
            yield return ((bool)obj) ? 1U : 0U;
            yield break;
        }
        
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1U, "At least one word is required to decode bool");
            return LineManagerActivityQueue.BuildAssistant(BinaryReaderHelpers.ReadUInt32BigEndian(reader));
        }
        
        /// <summary>
        /// Only 0 and 1 are valid. Any other word, such as 2, decodes to null rather than to true.
        /// </summary>
        private static object BuildAssistant(uint queryHeader)
        {
            if (queryHeader == 0U)
            {
                return false;
            }
            if (queryHeader != 1U)
            {
                return null;
            }
            return true;
        }
    }
    
    [TypeAttribute(typeof(byte[]))]
    internal sealed class ConditionInvokerActivityQueue : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            byte[] j = obj as byte[];
            PriroraAssert.Assert(j != null);
            // Each byte widens to its own word, so a 3-byte array yields 3 words. The projection
            // is deferred until the result is enumerated.
            return j.Select((byte l) => (uint)l);
        }
        
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            List<byte> j = new List<byte>();
            uint k = 0U;
            // Stops at maxWords words or at the end of the stream, whichever comes first, so a
            // maxWords of 0 reads nothing. Position and Length require a seekable stream.
            while (k++ < maxWords && reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // Keeps only the low byte of each word, so 0x00000141 becomes 0x41.
                j.Add((byte)BinaryReaderHelpers.ReadUInt32BigEndian(reader));
            }
            return j.ToArray();
        }
    }
    
    internal static class OptionsSetActivityQueue
    {
        /// <summary>
        /// Rotates the running sum right by one bit within 32 bits and then adds the next word. For
        /// [1, 2], the sum becomes 1 and then 0x80000000 + 2 = 0x80000002. An empty sequence yields
        /// 0.
        /// </summary>
        public static uint PublishDeployment(this IEnumerable<uint> queryHeader)
        {
            PriroraAssert.Assert(queryHeader != null);
            long num = 0L;
            foreach (uint num2 in queryHeader)
            {
                // Moves the lowest bit to bit 31 while shifting the rest down, which is a 32-bit
                // right rotation done in a long.
                num = (num >> 1) + ((num & 1L) << 31);
                num += (long)((ulong)num2);
                // Discards the carry above 32 bits, so 0xFFFFFFFF + 1 wraps to 0.
                num &= 4294967295L;
            }
            return (uint)num;
        }
    }
    
    [TypeAttribute(typeof(float))]
    internal sealed class DirectoryQueueActivityQueue : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            PriroraAssert.Assert(obj is float);
            // Reinterprets the IEEE bits without converting the value, so 1.0f is written as
            // 0x3F800000. GetBytes and ToUInt32 use the same machine byte order, so the bits
            // survive unchanged.
            yield return BitConverter.ToUInt32(BitConverter.GetBytes((float)obj), 0);
            yield break;
        }
        
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1U, "At least one word is required to decode float");
            // Reverses the encoding by turning the word's bytes back into a float with the same
            // bit pattern.
            return BitConverter.ToSingle(BitConverter.GetBytes(BinaryReaderHelpers.ReadUInt32BigEndian(reader)), 0);
        }
    }

    [TypeAttribute(typeof(int))]
    internal sealed class PartitionContextActivityQueue : TypeCodec
    {
        public override IEnumerable<uint> Encode(object obj)
        {
            // There is no type assertion here, so a non-int argument fails its cast only when the
            // sequence is first enumerated.
            yield return (uint)((int)obj);
            yield break;
        }
        
        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(maxWords >= 1U, "At least one word is required to decode int");
            // Reads one word and casts it back to int.
            return (int)BinaryReaderHelpers.ReadUInt32BigEndian(reader);
        }
    }
}
