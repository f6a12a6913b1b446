/*
 * Holds a second LineService encoder, a registry mapping types and ParameterIds to TypeCodecs, and
 * a codec for plain uint values. DatabaseStream encodes ParameterData like QueueEditor, but it
 * goes through AddinList.CloseActivator and places its ParameterResultCode before the count.
 * OutlineLoader fills its type table first and derives the ParameterId table from it. As a result,
 * lookup by ParameterId only returns codecs that are also registered by type.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

using PRIRORA.UtilsLib;
using System.Linq;
using PRIRORA.WelveZo;



namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class DatabaseStream : LineService
    {
        public const ResultCode lineCollectionAndgeneratorList = default(ResultCode);
        private ResultCode parameterResultCode;

        public DatabaseStream(ParameterId parameterId) : base(parameterId)
        {
            // Starts at default(ResultCode) until a caller sets the property.
            ParameterResultCode = lineCollectionAndgeneratorList;
        }

        public ResultCode ParameterResultCode
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                return parameterResultCode;
            }

            set
            {
                parameterResultCode = value;
            }
        }

        public EncoderOutput EditMenuAndClearServer(ILooksUpTypeCodecs codecs, IEnumerable<ParameterData> parameterDatas)
        {
            var registeredTypeEncoder = ExtractPackageAndClearServer(codecs);
            if (registeredTypeEncoder == null)
            {
                throw new NotSupportedException();
            }

            var encodedPacket = parameterDatas.Select(paramData => AddinList.CloseActivator(paramData, registeredTypeEncoder).ToArray()).ToArray();
            return DeleteIconAndClearServer(encodedPacket);
        }

        protected override uint AttachDockingPaneAndClearServer
        {
            // Equals the number of words ViewToolboxAndClearServer yields: the result code, the
            // word count and the CloseActivator value.
            get { return 3; }
        }

        protected override IEnumerable<uint> ViewToolboxAndClearServer(IEnumerable<uint> words)
        {
            yield return (uint)ParameterResultCode;
            yield return (uint)words.Count();
            yield return SolutionContext.CloseActivator(words);
        }
    }

    internal abstract class AssistantService : TypeCodec
    {
        protected AssistantService()
        {
        }

        public override IEnumerable<uint> Encode(object obj)
        {
            // Subclasses inherit an encoder that yields no words at all.
            yield break;
        }
    }

    internal sealed class OutlineLoader : ILooksUpTypeCodecs
    {
        private readonly Dictionary<Type, TypeCodec> codecsByType;
        private readonly Dictionary<ParameterId, TypeCodec> codecsByParameterId;

        public OutlineLoader()
        {
            TypeCodec[] codecItems = {
                new DialogProvider(),
                new EmulatorCollection(),
                new PluginQueue(),
                new ColourTypeCodec(), 
                new PaneConverter(),
                new StubFactory(),
                new BitmapToken(),
                new AssemblyService(),
                new ToolboxToken()
            };

            // ToDictionary throws ArgumentException if two codecs report the same EncodedType.
            codecsByType = codecItems.ToDictionary(handler => handler.EncodedType, handler => handler);

            // This must run after codecsByType is filled, because CreateCodecEntry resolves each
            // enum entry's attribute type through GetTypeEncoder(Type).
            codecsByParameterId = CreateCodecsByParameterId();
        }

        private Dictionary<ParameterId, TypeCodec> CreateCodecsByParameterId()
        {
            // Keeps only those ParameterId entries whose TypeAttribute value is present and whose
            // Type has a registered codec. The other entries are dropped instead of being mapped
            // to null.
            return AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
                .Where(pair => pair.Value != null)
                .Select(CreateCodecEntry)
                .Where(pair => pair.wordStream != null)
                .ToDictionary(pair => pair.id, pair => pair.wordStream);
        }

        public TypeCodec GetTypeEncoder(Type encodedType)
        {
            TypeCodec codecItem;
            // Returns null for an unregistered type. A null Type throws ArgumentNullException from
            // the Dictionary.
            return codecsByType.TryGetValue(encodedType, out codecItem) ? codecItem : null;
        }

        public TypeCodec GetTypeEncoder(ParameterId parameterId)
        {
            TypeCodec codecItem;
            return codecsByParameterId.TryGetValue(parameterId, out codecItem) ? codecItem : null;
        }

        private TreeNodeEventArgs<ParameterId, TypeCodec> CreateCodecEntry(KeyValuePair<ParameterId, TypeAttribute> entry)
        {
            return new TreeNodeEventArgs<ParameterId, TypeCodec>(entry.Key, GetTypeEncoder(entry.Value.Type));
        }
    }

    [TypeAttribute(typeof(uint))]
    internal sealed class AssemblyService : TypeCodec
    {
        public AssemblyService()
        {
        }
        public override IEnumerable<uint> Encode(object obj)
        {
            // Accepts a boxed uint or a boxed int. In an unchecked context an int is reinterpreted
            // bit for bit, so -1 encodes as 0xFFFFFFFF. Any other type fails at unboxing, and
            // because this is an iterator, the exception surfaces only when the sequence is
            // enumerated.
            yield return obj is uint ? (uint)obj : (uint)(int)obj;
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // Consumes exactly one word and returns 1 as the count used. The output is always a
            // boxed uint, even for values that were encoded from an int.
            if (!words.MoveNext()) throw new InvalidOperationException();
            var mworld = words.Current;
            output = mworld;
            return 1;
        }
    }
}
