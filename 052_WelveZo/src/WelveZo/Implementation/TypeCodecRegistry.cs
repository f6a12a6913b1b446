/*
 * Maps value types and parameter ids to the codecs that encode and decode them. One lazily created
 * instance builds a type-keyed table from a fixed list of codec objects, then derives a
 * parameter-keyed table by reading each ParameterId entry's TypeAttribute and looking up that type
 * in the first table. Both lookups return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class TypeCodecRegistry
    {
        readonly Dictionary<Type, TypeCodec> typeCodecs;
        readonly Dictionary<ParameterId, TypeCodec> parameterCodecs;

        static readonly Lazy<TypeCodecRegistry> instance = new Lazy<TypeCodecRegistry>(() => new TypeCodecRegistry());

        TypeCodecRegistry()
        {
            TypeCodec[] builtInCodecs = new TypeCodec[]
            {
                new AnalogueInputModeTypeCodec(),
                new BooleanTypeCodec(),
                new ByteArrayTypeCodec(),
                new ColourTypeCodec(),
                new FloatTypeCodec(),
                new IntTypeCodec(),
                new TextFileOptionsSymbolSite(),
                new GroupListSymbolSite(),
                new ConfigSymbolSite()
            };

            // ToDictionary throws if two codecs report the same EncodedType, so each type maps to
            // exactly one codec.
            typeCodecs = builtInCodecs.ToDictionary(x => x.EncodedType, x => x);
            // Must run after typeCodecs is assigned, because CreateParameterCodecs resolves codecs
            // through TypeCodecFromType.
            parameterCodecs = CreateParameterCodecs();
        }

        public static TypeCodecRegistry Instance => instance.Value;

        Dictionary<ParameterId, TypeCodec> CreateParameterCodecs()
        {
            // Parameter ids without a TypeAttribute, or whose type has no registered codec, are
            // dropped, so TypeCodecFromParameterId returns null for them.
            return
                AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>().
                    Where(x => x.Value != null).
                    Select(x => new { ParamId = x.Key, Codec = TypeCodecFromType(x.Value.Type) }).
                    Where(x => x.Codec != null).
                    ToDictionary(x => x.ParamId, x => x.Codec);
        }

        public TypeCodec TypeCodecFromType(Type type)
        {
            TypeCodec codec;

            if(!typeCodecs.TryGetValue(type, out codec))
            {
                return null;
            }
            return codec;
        }

        public TypeCodec TypeCodecFromParameterId(ParameterId paramId)
        {
            TypeCodec codec;

            if(!parameterCodecs.TryGetValue(paramId, out codec))
            {
                return null;
            }
            return codec;
        }
    }
}
