/*
 * Indexes every TypeCodec supplied through MEF, first by the type each one encodes and then by
 * ParameterId, using the TypeAttribute on each enum entry to pick the codec. As a shared part, one
 * instance and its two tables serve all importers. Both lookups return null rather than throwing
 * when no codec is known.
 */
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation.Streaming;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Prepares byte-order encoders for the known parameter types.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TemplateLoader : ILooksUpTypeCodecs
    {
        #region Fields

        private readonly Dictionary<Type, TypeCodec> typeCodecs;
        private readonly Dictionary<ParameterId, TypeCodec> parameterCodecs;
        #endregion

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        [ImportingConstructor]
        public TemplateLoader([ImportMany] IEnumerable<TypeCodec> codecs)
        {

            var allCodecs = codecs;

            var getKey = new Func<TypeCodec, Type>(GetEncodedType);
            var getValue = new Func<TypeCodec, TypeCodec>(GetCodec);

            // ToDictionary throws ArgumentException if two codecs report the same EncodedType and
            // ArgumentNullException for a null EncodedType, so construction fails in those cases.
            this.typeCodecs = allCodecs.ToDictionary(getKey, getValue);

            // Must run after typeCodecs is assigned, because building the parameter table resolves
            // each attribute's type through GetTypeEncoder(Type).
            parameterCodecs = BuildParameterCodecs();
        }

        private Dictionary<ParameterId, TypeCodec> BuildParameterCodecs()
        {
            // load the attributes:
            var attributes = AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>();

            // only those with encoder attributes:
            var pairs = from it in attributes
                    where it.Value != null
                    // pair them with the corresponding encoder instances:
                    select new ConnectionStack<ParameterId, TypeCodec>(it.Key, GetTypeEncoder(it.Value.Type));
            // Drops entries whose attribute names a type with no registered codec, so
            // GetTypeEncoder(ParameterId) returns null for them just as for entries without the
            // attribute.
            var withEncoder = from it in pairs
                    // skip the parameters without an encoder:
                    where it.wordStream != null
                    select it;

            var getKey = new Func<ConnectionStack<ParameterId, TypeCodec>, ParameterId>(GetParameterId);
            var getValue = new Func<ConnectionStack<ParameterId, TypeCodec>, TypeCodec>(GetWordStream);

            // Both queries are deferred and run only here, when ToDictionary enumerates them.
            return withEncoder.ToDictionary(getKey, getValue);
        }

        /// <summary>
        /// Gets the type converter for the specified type.
        /// </summary>
        public TypeCodec GetTypeEncoder(Type encodedType)
        {
            TypeCodec codec;
            // A null encodedType makes TryGetValue throw ArgumentNullException.
            if (typeCodecs.TryGetValue(encodedType, out codec))
            {
                return codec;
            }
            return null;
        }

        /// <summary>
        /// Gets the type converter for the specified parameter identifier.
        /// </summary>
        public TypeCodec GetTypeEncoder(ParameterId parameterId)
        {
            TypeCodec codec;
            if (parameterCodecs.TryGetValue(parameterId, out codec))
            {
                return codec;
            }
            return null;
        }

        #region Selectors

        /// <summary>
        /// Selector methods passed as delegates to the ToDictionary calls above.
        /// </summary>
        private static Type GetEncodedType(TypeCodec codec)
        {
            return codec.EncodedType;
        }


        private static TypeCodec GetCodec(TypeCodec codec)
        {
            return codec;
        }


        private static ParameterId GetParameterId(ConnectionStack<ParameterId, TypeCodec> entry)
        {
            return entry.id;
        }


        private static TypeCodec GetWordStream(ConnectionStack<ParameterId, TypeCodec> entry)
        {
            return entry.wordStream;
        }

        #endregion
    }
}
