/*
 * Maps both .NET types and parameter ids to word codecs. The constructor builds a type-keyed table
 * from a fixed codec list, then derives the id-keyed table from it. Each ParameterId entry
 * carrying a TypeAttribute is paired with the codec registered for that attribute's type, and ids
 * whose type has no codec are dropped. Both lookups return null on a miss rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Provides serialisation methods for a number of common .NET types,
	/// ids and all types corresponding to expected parameters.
	/// </summary>
	internal sealed class LineTypeMethodTree : ILooksUpTypeCodecs
	{
		private readonly Dictionary<Type, TypeCodec>        outputCollection;
		private readonly Dictionary<ParameterId, TypeCodec> childWrapper;

		public LineTypeMethodTree()
		{
			var standardEncoders = new TypeCodec[]
			{
				new StubOptionsMethodTree(), new LineHelperMethodTree(), new GroupProviderMethodTree(),

				new ColourTypeCodec(),
				new ActivatorSiteMethodTree(),
				new TreeNodeInfoMethodTree(),
				new BuilderSerializerMethodTree(),
				new TextFileFactoryMethodTree(),
				new GroupHelperMethodTree()
			};

			// ToDictionary throws if two codecs report the same EncodedType, so each listed codec
			// must cover a distinct type.
			outputCollection = standardEncoders
			   .ToDictionary(x => x.EncodedType, x => x);

			// This must come after the type table is assigned, because the id table is resolved
			// through GetTypeEncoder(Type).
			childWrapper = RebuildServer();
		}

		private Dictionary<ParameterId, TypeCodec> RebuildServer()
		{
			return AttributeHelpers.GetFromEnumEntries<ParameterId, TypeAttribute>()
			   .Where(kvp => kvp.Value != null).Select(CheckDatabase)
			   .Where(kvp => kvp.wordStream != null).ToDictionary(kvp => kvp.id, kvp => kvp.wordStream);
		}

		#region Implementation of ILooksUpTypeCodecs

		public TypeCodec GetTypeEncoder(Type encodedType)
		{
			return outputCollection.TryGetValue(encodedType, out var encoder) ? encoder : null;
		}

		public TypeCodec GetTypeEncoder(ParameterId parameterId)
		{
			return childWrapper.TryGetValue(parameterId, out var encoder) ? encoder : null;
		}

		#endregion

		private StoreLoaderMethodTree<ParameterId, TypeCodec> CheckDatabase(KeyValuePair<ParameterId, TypeAttribute>
			outputCollection)
		{
			return new StoreLoaderMethodTree<ParameterId, TypeCodec>(outputCollection.Key,
			                                                         GetTypeEncoder(outputCollection.Value.Type));
		}
	}
}
