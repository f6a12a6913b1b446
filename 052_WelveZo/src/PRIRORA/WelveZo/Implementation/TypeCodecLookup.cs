using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Responsible for assembling and retrieving the different
    /// <see cref="TypeCodec"/> instances as needed.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class TypeCodecLookup : ILooksUpTypeCodecs
    {
        // Codecs by the type they encode
        private readonly Dictionary<Type, TypeCodec> typeCodecs;

        // All of the parameter converters
        private readonly Dictionary<ParameterId, TypeCodec> parameterCodecs;

        [ImportingConstructor]
        public TypeCodecLookup(
            [ImportMany] IEnumerable<TypeCodec> typeCodecs)
        {
            // Keyed by EncodedType; two exported codecs for the same type make ToDictionary throw,
            // so the part fails to compose.
            this.typeCodecs = typeCodecs.ToDictionary(c => c.EncodedType, c => c);
            // Must run after typeCodecs is filled, since building the parameter map looks each
            // parameter's type up there.
            parameterCodecs = BuildParameterCodecs();
        }

        /// <summary>
        /// Assembles the parameter converters.
        /// </summary>
        private Dictionary<ParameterId, TypeCodec> BuildParameterCodecs()
        {
            // Enum entries with no TypeAttribute are dropped, and so are those whose type has no
            // registered codec, so lookups for them return null.
            return AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
                .Where(pa => pa.Value != null)
                .Select(PairWithCodec)
                .Where(c => c.wordStream != null)
                .ToDictionary(c => c.id, c => c.wordStream);
        }

        /// <summary>
        /// Retrieves a <see cref="TypeCodec"/> for a specific <see cref="Type"/>.
        /// </summary>
        /// <param name="encodedType">
        /// The type that the encoder encodes.
        /// </param>
        /// <returns>
        /// The <see cref="TypeCodec"/> instance.
        /// </returns>
        public TypeCodec GetTypeEncoder(Type encodedType)
        {
            TypeCodec converter;
            // Returns null for an unregistered type instead of throwing.
            return typeCodecs.TryGetValue(encodedType, out converter) ? converter : null;
        }

        /// <summary>
        /// Retrieves a type converter for a specific <see cref="ParameterId"/>.
        /// </summary>
        /// <param name="parameterId">
        /// The parameter ID to retrieve a converter for.
        /// </param>
        /// <returns>
        /// The <see cref="TypeCodec"/> instance.
        /// </returns>
        public TypeCodec GetTypeEncoder(ParameterId parameterId)
        {
            TypeCodec converter;
            // Returns null when the parameter has no TypeAttribute or no codec exists for its
            // type.
            return parameterCodecs.TryGetValue(parameterId, out converter) ? converter : null;
        }

        /// <summary>
        /// Pairs a parameter ID with the codec for the type named in its attribute; the codec may
        /// be null.
        /// </summary>
        private ActivatorStream<ParameterId, TypeCodec> PairWithCodec(
            KeyValuePair<ParameterId, TypeAttribute> entry)
        {
            return new ActivatorStream<ParameterId, TypeCodec>(
                entry.Key,
                GetTypeEncoder(entry.Value.Type));
        }
    }
}
