namespace PRIRORA.WelveZo.Implementation
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    ///   Stream serialisation helper class. Singleton, instantiated via static property.
    /// </summary>
    internal sealed class StreamOutlineAttribute
    {
        #region Static Fields

        /// <summary>
        ///   Static member Lazy creation of this (singleton)
        /// </summary>
        private static readonly Lazy<StreamOutlineAttribute> instance = new Lazy<StreamOutlineAttribute>(() => new StreamOutlineAttribute());

        #endregion

        #region Fields

        /// <summary>
        ///   TypeStreamHelper Lookup dictionary, type to TypeStreamHelper
        /// </summary>
        private readonly Dictionary<Type, TypeCodec> typeCodecs;

        /// <summary>
        ///   TypeStreamHelper Lookup dictionary ParamID to TypeStreamHelpr Lookup dictionary
        /// </summary>
        private readonly Dictionary<ParameterId, TypeCodec> parameterCodecs;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "StreamOutlineAttribute" /> class
        ///   Instantiates the singleton instance of stream helper and sets up internal lookup tables
        /// </summary>
        private StreamOutlineAttribute()
        {
            // Each codec must report a different EncodedType, because ToDictionary throws on
            // duplicate keys and the singleton would then fail to build.
            var helpers = new TypeCodec[]
                              {
                                  new AssistantOutlineAttribute(), new DirectorySiteOutlineAttribute(), new ClientConverterOutlineAttribute(), 
                                  new ColourTypeCodec(), new RegistrySetOutlineAttribute(), new VectorOptionsOutlineAttribute(), 
                                  new IconConverterOutlineAttribute(), new GroupOutlineAttribute(), new ActivatorServiceOutlineAttribute()
                              };

            // map of encoded type to TypeStremHelper
            this.typeCodecs = helpers.ToDictionary(x => x.EncodedType, x => x);

            // map of param id to TypeStreamHelper
            this.parameterCodecs = this.BuildParameterCodecs();
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///   Gets StreamHelper.Singleton.
        /// </summary>
        public static StreamOutlineAttribute AttachWindow
        {
            get
            {
                // Lazy<T> defaults to thread-safe creation, so the constructor and both tables are
                // built once on first access.
                return instance.Value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Gets TypeStreamHelper from Type
        /// </summary>
        /// <param name = "type">
        ///   Type to use in lookup.
        /// </param>
        /// <returns>
        ///   Returns TypeStreamHelper, or null on not found.
        /// </returns>
        public TypeCodec RegisterTreeNode(Type type)
        {
            TypeCodec result;
            if (!this.typeCodecs.TryGetValue(type, out result))
            {
                // A missing type returns null rather than throwing, so callers must check for
                // null.
                return null;
            }

            return result;
        }

        /// <summary>
        ///   Gets TypeStreamHelper from ParamId
        /// </summary>
        /// <param name = "id">
        ///   Param id to use in lookup.
        /// </param>
        /// <returns>
        ///   Returns TypeStreamHelper, or null on not found.
        /// </returns>
        public TypeCodec RegisterTreeNode(ParameterId id)
        {
            TypeCodec result;
            if (!this.parameterCodecs.TryGetValue(id, out result))
            {
                // A parameter has no entry if its enum member has no TypeAttribute or its type has
                // no registered codec.
                return null;
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Builds the internal ParamID / TypeStreamHelper lookup
        /// </summary>
        /// <returns>
        ///   The lookup.
        /// </returns>
        private Dictionary<ParameterId, TypeCodec> BuildParameterCodecs()
        {
            // Enum members without a TypeAttribute, and types with no codec in the list above, are
            // silently left out instead of causing an error.
            return AttributeHelpers
                .GetFromEnumEntries<ParameterId, TypeAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => new { id = entry.Key, codec = this.RegisterTreeNode(entry.Value.Type) })
                .Where(pair => pair.codec != null)
                .ToDictionary(pair => pair.id, pair => pair.codec);
        }

        #endregion
    }
}
