/*
 * Keeps a single, lazily built registry of the type codecs, which can be looked up by the type a
 * codec encodes or by a ParameterId. The constructor fills the type table first and then builds
 * the ParameterId table from it. Each ParameterId enum entry whose TypeAttribute names a type with
 * a registered codec maps to that codec. Both lookups return null when nothing matches, and no
 * code here changes the tables after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class StubInfoEditorSerializer
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so concurrent first accesses build
        /// exactly one instance.
        /// </summary>
        private static readonly Lazy<StubInfoEditorSerializer>
                                 lazyInstance = new Lazy<StubInfoEditorSerializer>(() => new StubInfoEditorSerializer());

        public static StubInfoEditorSerializer UncheckStream
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        private readonly Dictionary<Type, TypeCodec> parentUri;
        private readonly Dictionary<ParameterId, TypeCodec> containerDisposed;

        private StubInfoEditorSerializer()
        {
            // Each codec's EncodedType becomes a key, and ToDictionary throws ArgumentException on
            // a duplicate, so each encoded type may appear only once in this list.
            TypeCodec[] sessionPosition =
            {
                new GroupAttributeEditorSerializer(),
                new GroupConverterEditorSerializer(),
                new CommandTypeEditorSerializer(),
                new ColourTypeCodec(),
                new AddinCollectionEditorSerializer(),
                new ConditionTableEditorSerializer(),
                new DriveFactoryEditorSerializer(),
                new PackageFactoryEditorSerializer(),
                new ToolbarInfoEditorSerializer()
            };

            parentUri = sessionPosition.ToDictionary(b => b.EncodedType, b => b);
            // This must run after parentUri is filled, because GetCodecLookupTable resolves each
            // attribute's type through the type lookup.
            containerDisposed = GetCodecLookupTable();
        }

        public TypeCodec GenerateAssembly(Type dictionary)
        {
            TypeCodec converter;
            return !parentUri.TryGetValue(dictionary, out converter) ? null : converter;
        }

        public TypeCodec GenerateAssembly(ParameterId dictionary)
        {
            TypeCodec converter;
            return !containerDisposed.TryGetValue(dictionary, out converter) ? null : converter;
        }

        private Dictionary<ParameterId, TypeCodec> GetCodecLookupTable()
        {
            // Skips entries whose attribute value is null and entries whose type has no codec
            // here; for example, an id tagged with typeof(float) maps to the float codec.
            return AttributeHelpers
                  .GetFromEnumEntries<ParameterId, TypeAttribute>()
                  .Where(entry => entry.Value != null)
                  .Select(entry => new { id = entry.Key, wordStream = GenerateAssembly(entry.Value.Type) })
                  .Where(kvp => kvp.wordStream != null)
                  .ToDictionary(kvp => kvp.id, kvp => kvp.wordStream);
        }
    }
}
