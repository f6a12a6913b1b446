using PRIRORA.NetworkTypes;

/// <summary>
/// Contains methods specifically for display, independent of the rest of the program.
/// </summary>
namespace USBTiles
{

	/// <summary>
	/// Provides data for an event that carries a tile drawing.
	/// </summary>
	public class TileEventArgs : ValueEventArgs
	{
		/// <summary>
		/// The tile is held by reference, so later drawing on it is visible to handlers.
		/// </summary>
		public TileEventArgs(TileCanvas tile) { this.tile = tile; }
		public TileCanvas Tile { get { return tile; } }
        private readonly TileCanvas tile;
	}
}
