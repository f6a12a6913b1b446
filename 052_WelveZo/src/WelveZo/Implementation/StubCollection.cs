using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
    /// Collection of type codecs
    /// </summary>
    internal sealed class TypeCodecCollection : ILooksUpTypeCodecs
    {
        /// <summary>
        /// Keyed by each codec's EncodedType, so two codecs reporting the same type make the
        /// constructor throw from ToDictionary.
        /// </summary>
        private readonly Dictionary<Type, TypeCodec> codecsByType;
        private readonly Dictionary<ParameterId, TypeCodec> codecsByParameterId;
        
        public TypeCodecCollection()
        {
            // Every codec the lookup can return must be listed here; a type without an entry
            // yields a null codec.
            var codecs = new TypeCodec[]
            {
                new CommandOptions(),
                new FunctionManager(),
                new EditorScope(),
                new ColourTypeCodec(), new DeploymentEditor(),
                new PackageList(),
                new OwnerTypeCodec(), new UInt32TypeCodec(),
                new VoidTypeCodec(),
            };

            codecsByType = codecs.ToDictionary(
                codec => codec.EncodedType, codec => codec);

            // Must run after codecsByType is filled, because the parameter map is resolved through
            // GetTypeEncoder on that dictionary.
            codecsByParameterId = BuildParameterCodecs();
        }

        /// <summary>
        /// Builds a dictionary mapping parameter Ids to type codecs from the 
        /// TypeAttribute of ParameterId
        /// </summary>
        private Dictionary<ParameterId, TypeCodec> BuildParameterCodecs()
        {
            // Enum entries without a TypeAttribute, or whose type has no registered codec, are
            // dropped, so lookups for those parameters return null.
            return AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => new FunctionToken<ParameterId, TypeCodec>(entry.Key, GetTypeEncoder(entry.Value.Type)))
                .Where(token => token.wordStream != null)
                .ToDictionary(token => token.id, token => token.wordStream);
        }

        /// <summary>
        /// Returns the response encoder associated with the encodedType 
        /// </summary>
        /// <param name="encodedType">Type of the encoded.</param>
        /// <returns>Response encoder</returns>
        public TypeCodec GetTypeEncoder(Type encodedType)
        {
            // Returns null rather than throwing for an unregistered type; callers must check.
            if (!codecsByType.TryGetValue(encodedType, out var codec))
            {
                return null;
            }

            return codec;
        }

        /// <summary>
        /// Returns the type codec associated with the parameter id
        /// </summary>
        /// <param name="parameterId">The parameter id</param>
        /// <returns>TypeCodec</returns>
        public TypeCodec GetTypeEncoder(ParameterId parameterId)
        {
            // Returns null for parameters without a usable codec; callers must check.
            if (!codecsByParameterId.TryGetValue(parameterId, out var codec))
            {
                return null;
            }
            return codec;
        }
    }

    [TypeAttribute(typeof(UInt32))]
    internal sealed class UInt32TypeCodec : TypeCodec
    {
        /// <summary>
        /// This component of the byte stream is comprised of four bytes to represent type UInt32 and 
        /// does not conform to a generic one-argument function for which n words make up the byte stream.
        /// </summary>
        public UInt32TypeCodec() { }

        public override IEnumerable<UInt32> Encode(object obj)
        {
            // A boxed UInt32 is written as is; otherwise the unboxing cast needs a boxed Int32.
            // Negative values keep their bit pattern, so -1 becomes 0xFFFFFFFF.
            yield return obj is UInt32 unsignedValue ? unsignedValue : (UInt32) (Int32) obj;
        }

        public override UInt32 Decode(IEnumerator<uint> words, UInt32 maxWords, out object output)
        {
            // An exhausted stream is an error rather than a default value.
            if (!words.MoveNext()) throw new InvalidOperationException();
            var paramValue = words.Current;
            // The decoded value is boxed as UInt32, not Int32.
            output = paramValue;
            return 1;
        }
    }

    [TypeAttribute(typeof(void))]
    internal sealed class VoidTypeCodec : TypeCodec
    {
        /// <summary>
        /// This component of the byte stream carries no value to represent type void; it is encoded as a single 
        /// zero word and decoded from that one word.
        /// </summary>
        public VoidTypeCodec() { }

        public override IEnumerable<UInt32> Encode(object obj)
        {
            // Void still occupies one word on the wire when encoded.
            yield return 0;
        }

        public override UInt32 Decode(IEnumerator<uint> words, UInt32 maxWords, out object output)
        {
            // Consumes the one word Encode writes and reports it used.
            words.MoveNext();
            output = 0;
            return 1;
        }
    }
}
