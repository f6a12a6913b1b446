/*
 * Keeps a serializable list of tiles and looks one up by serial, creating and storing an empty
 * tile when none matches.
 */
using System.Collections.Generic;

namespace PRIRORA.USBTiles.Configuration
{
    public class TileConfiguration : UtilsLib.FileSerializableObject<TileConfiguration>
    {
        public TileConfiguration()
        {
            Tiles = new List<Tile>();
        }
        public List<Tile> Tiles { get; set; }

        /// <summary>
        /// Serial comparison ignores case, and a null serial matches a tile whose serial is null;
        /// with no match the new tile is appended.
        /// </summary>
        public Tile GetTileFromSerial(string serial)
        {
            foreach (var tile in Tiles)
            {
                if (string.Equals(tile.Serial, serial, System.StringComparison.OrdinalIgnoreCase))
                {
                    return tile;
                }
            }

            var newTile = new Tile {Serial = serial};

            Tiles.Add(newTile);
            
            return newTile;
        }
    }
}
