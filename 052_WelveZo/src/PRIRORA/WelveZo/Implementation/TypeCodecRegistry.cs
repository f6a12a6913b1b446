/*
 * Maps CLR types and parameter identifiers to codec objects that turn values into 32-bit words and
 * back. A single lazily created instance first fills the type table from a fixed list of codecs,
 * keyed by each codec's EncodedType. It then builds the parameter table by reading the
 * TypeAttribute on each ParameterId entry and looking up the codec for the type that attribute
 * names. Both GetCodec overloads return null when no codec is registered for the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class TypeCodecRegistry
    {
        private readonly Dictionary<Type, TypeCodec> codecsByType;
        private readonly Dictionary<ParameterId, TypeCodec> codecsByParameter;

        private TypeCodecRegistry()
        {
            TypeCodec[] codecs =
            {
                new AnalogueInputModeTypeCodec(), new BoolTypeCodec(),
                new ByteArrayTypeCodec(), new ColourTypeCodec(), new FloatTypeCodec(),
                new IntTypeCodec(), new ImageInfoDirectoryManager(),
                new FunctionStackDirectoryManager(), new PathSiteDirectoryManager()
            };
            // ToDictionary throws if two codecs in the list report the same EncodedType.
            codecsByType = codecs.ToDictionary(codec => codec.EncodedType, codec => codec);

            // This must run after codecsByType is assigned, because CreateParameterCodecs calls
            // GetCodec(Type).
            codecsByParameter = CreateParameterCodecs();
        }

        private static readonly Lazy<TypeCodecRegistry> instance =
            new Lazy<TypeCodecRegistry>(() => new TypeCodecRegistry());

        public static TypeCodecRegistry Instance
        {
            get { return instance.Value; }
        }

        private Dictionary<ParameterId, TypeCodec> CreateParameterCodecs()
        {
            // Entries with no TypeAttribute, or whose attribute type has no registered codec, are
            // dropped from the table.
            return AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => new { parameterId = entry.Key, codec = GetCodec(entry.Value.Type) })
                .Where(pair => pair.codec != null)
                .ToDictionary(pair => pair.parameterId, pair => pair.codec);
        }

        public TypeCodec GetCodec(Type type)
        {
            TypeCodec codec;
            if (!codecsByType.TryGetValue(type, out codec))
            {
                return null;
            }
            return codec;
        }

        public TypeCodec GetCodec(ParameterId parameterId)
        {
            TypeCodec codec;
            if (!codecsByParameter.TryGetValue(parameterId, out codec))
            {
                return null;
            }
            return codec;
        }
    }
}
