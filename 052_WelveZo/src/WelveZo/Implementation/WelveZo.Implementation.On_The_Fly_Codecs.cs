/*
 * A shared MEF part imports every exported TypeCodec and indexes it by EncodedType, then maps each
 * ParameterId enum entry carrying a TypeAttribute to the codec for that attribute's Type. Both
 * lookups return null when nothing is registered. UIntTypeCodec and VoidTypeCodec are exported
 * codecs that each encode to one word.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation.Messaging;
using SolteRen;

namespace PRIRORA.WelveZo.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class PartitionResolver : ILooksUpTypeCodecs
	{
		readonly Dictionary<Type, TypeCodec> CodecsByType;
		readonly Dictionary<ParameterId, TypeCodec> CodecsByParameterId;

		[ImportingConstructor]
		public PartitionResolver(
			[ImportMany] IEnumerable<TypeCodec> typeCodecs)
		{
			// Two codecs with the same EncodedType make ToDictionary throw, which fails
			// construction of this part.
			CodecsByType = typeCodecs.ToDictionary(x => x.EncodedType, x => x);
			// Must run after CodecsByType is filled, because BuildParameterCodecs resolves codecs
			// through GetTypeEncoder(Type).
			CodecsByParameterId = BuildParameterCodecs();
		}

		Dictionary<ParameterId, TypeCodec> BuildParameterCodecs()
		{
			// Enum entries without the attribute are dropped, and so are entries whose Type has no
			// registered codec, since GetTypeEncoder returns null for them.
			return AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
				.Where(entry => entry.Value != null)
				.Select(entry => CreateInvoker(entry))
				.Where(invoker => invoker.wordStream != null)
				.ToDictionary(invoker => invoker.id, invoker => invoker.wordStream);
		}

		public TypeCodec GetTypeEncoder(Type encodedType)
		{
			TypeCodec retval;
			if (!CodecsByType.TryGetValue(encodedType, out retval))
			{
				return null;
			}
			return retval;
		}

		/// <summary>
		/// Returns null for a ParameterId that had no attribute or whose Type had no codec.
		/// </summary>
		public TypeCodec GetTypeEncoder(ParameterId parameterId)
		{
			TypeCodec retval;
			if (!CodecsByParameterId.TryGetValue(parameterId, out retval))
			{
				return null;
			}
			return retval;
		}

		MethodInvoker<ParameterId, TypeCodec> CreateInvoker(
			KeyValuePair<ParameterId, TypeAttribute> entry)
		{
			return new MethodInvoker<ParameterId, TypeCodec>(entry.Key, GetTypeEncoder(entry.Value.Type));
		}
	}


	[Export(typeof(TypeCodec))]
	[TypeAttribute(typeof(uint), false)]
	internal sealed class UIntTypeCodec : TypeCodec
	{
		public UIntTypeCodec()
		{
		}

		public override IEnumerable<uint> Encode(object obj)
		{
			// Accepts a boxed uint, or a boxed int reinterpreted as uint.
			yield return obj is uint ? (uint)obj : (uint)(int)obj;
		}

		/// <summary>
		/// Takes exactly one word and ignores maxWords; an empty enumerator throws. The output is
		/// the word boxed as uint.
		/// </summary>
		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
		{
			if (!words.MoveNext())
			{
				throw new InvalidOperationException();
			}
			output = words.Current;
			return 1;
		}
	}


	[Export(typeof(TypeCodec))]
	[TypeAttribute(typeof(void), false)]
	internal sealed class VoidTypeCodec : TypeCodec
	{
		public VoidTypeCodec()
		{
		}

		public override IEnumerable<uint> Encode(object obj)
		{
			// Encodes one zero word, which Decode consumes.
			yield return 0;
		}

		public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
		{
			// Reads the one zero word that Encode writes and reports it used.
			words.MoveNext();
			// The output is a boxed int zero, not a uint.
			output = 0;
			return 1;
		}
	}
}
