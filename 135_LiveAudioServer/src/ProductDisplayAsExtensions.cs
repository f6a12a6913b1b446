using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
    /// <summary>
    /// Maps each Product enum value to the DisplayAs value given by its DisplayAsAttribute, and
    /// maps product names to the same values. Both tables are built once in the static constructor
    /// and used for lookups afterwards.
    /// </summary>
    internal static class ProductDisplayAsExtensions
    {
        #region Private Fields

        private static readonly Dictionary<Product, DisplayAs> Table;
        private static readonly Dictionary<string, DisplayAs> ReverseTable;

        #endregion

        #region Constructors

        /// <summary>
        /// This runs once, before the class is first used. If ToDictionary meets a duplicate key,
        /// the ArgumentException surfaces to callers as a TypeInitializationException.
        /// </summary>
        static ProductDisplayAsExtensions()
        {
            var products = AttributeHelpers
                .GetFromEnumEntries<Product, DisplayAsAttribute>();

            Table = products.ToDictionary(productDisplayAsPair => productDisplayAsPair.Key, productDisplayAsPair => productDisplayAsPair.Value.DisplayAs);
            ReverseTable = Table.ToDictionary(productDisplayAsPair => productDisplayAsPair.Key.ToName(), productDisplayAsPair => productDisplayAsPair.Value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The name is just the enum's ToString text, and that text is also what ReverseTable uses
        /// as keys, so name lookups must match it exactly.
        /// </summary>
        public static string ToName(this Product product)
        {
            return product.ToString();
        }

        /// <summary>
        /// A dictionary of product names to DisplayAs values.
        /// </summary>
        public static Dictionary<string, DisplayAs> DisplayAsByName
        {
            // The shared dictionary instance is returned, so any change a caller makes alters the
            // table for everyone.
            get { return ReverseTable; }
        }

        public static DisplayAs ToDisplayAs(this Product product)
        {
            // A product with no entry in Table falls back to BlacklightThunderboltDirect instead
            // of failing.
            return Table.TryGetValueOrDefault(product, DisplayAs.BlacklightThunderboltDirect);
        }

        #endregion
    }
}
