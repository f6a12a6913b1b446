/*
 * Maps value types and parameter ids to their codecs. MEF composes one shared instance and passes
 * in every exported TypeCodec. The constructor indexes them by encoded type, then uses that index
 * to resolve the type named in each parameter's TypeAttribute. Both lookups return null for
 * unknown keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ConnectionStream : ILooksUpTypeCodecs {
        readonly Dictionary<Type, TypeCodec> encodersByType;
        readonly Dictionary<ParameterId, TypeCodec> encodersByParameter;

        [ImportingConstructor]
        public ConnectionStream([ImportMany] IEnumerable<TypeCodec> typeCodecs) {
            // Throws if two imported codecs report the same EncodedType.
            this.encodersByType = typeCodecs.ToDictionary(codec => codec.EncodedType, codec => codec);
            // Must run after the type index is filled, because building the parameter table looks
            // codecs up by type.
            encodersByParameter = BuildParameterEncoders();
        }

        Dictionary<ParameterId, TypeCodec> BuildParameterEncoders() {
            // Parameters without a TypeAttribute, or whose attribute names a type with no codec,
            // are left out, so lookups for them return null.
            return Utils.ContextOptionsStubLoader.DetachBookmark<ParameterId, TypeAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => new AspectSerializer<ParameterId, TypeCodec>(entry.Key, GetTypeEncoder(entry.Value.Type)))
                .Where(pair => pair.wordStream != null)
                .ToDictionary(pair => pair.id, pair => pair.wordStream);
        }

        public TypeCodec GetTypeEncoder(Type encodedType) {
            TypeCodec encoder;
            return encodersByType.TryGetValue(encodedType, out encoder) ? encoder : null;
        }

        public TypeCodec GetTypeEncoder(ParameterId parameterId) {
            TypeCodec encoder;
            return encodersByParameter.TryGetValue(parameterId, out encoder) ? encoder : null;
        }
    }
}
