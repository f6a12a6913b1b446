using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// A tile that displays the highest level of all sources.
    /// </summary>
    public class SymbolConverterServerLayout : OutlineScopeServerLayout
    {
        /// <summary>
        /// Initializes the tile.
        /// </summary>
        /// <param name="id">The ID of the tile.</param>
        /// <param name="regularity">The assigner regularity of the tile.</param>
        /// <param name="x">The X position of the tile.</param>
        /// <param name="y">The Y position of the tile.</param>
        /// <param name="settings">The tile settings.</param>
        /// <param name="display">The display on which this tile shows its value.</param>
        public SymbolConverterServerLayout(string id, AssignerRegularity regularity, int x, int y, ConditionServerLayout settings, EditorInvokerServerLayout display)
            : base(id, regularity, x, y, settings, display,
                ImageContextServerLayout.nextPropStore)
        {
        }
    }
}
