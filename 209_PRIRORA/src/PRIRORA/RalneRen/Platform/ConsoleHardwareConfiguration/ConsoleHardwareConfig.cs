/*
 * Holds a console's screen and tile layout and an optional follow-detail tile id, with a
 * FileSerializableObject base for reading and writing files. GetStringOfScreensAndTiles builds a
 * readable text dump of these values for display or logging. The parameterless constructor leaves
 * every property null, so code reading a loaded or newly built instance must allow for null
 * arrays.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration {
	public class ConsoleHardwareConfig : FileSerializableObject<ConsoleHardwareConfig>, IXmlDeserializationCallback {
		public ConsoleHardwareConfig() {}

		public ConsoleHardwareConfig(TileConfig[] tiles, ScreenConfig[] screens, int? followDetailTileId) {
			Tiles = tiles;
			Screens = screens;
			FollowDetailTileId = followDetailTileId;
		}

		public TileConfig[] Tiles { get; set; }
		public ScreenConfig[] Screens { get; set; }
		public int? FollowDetailTileId { get; set; }

		/// <summary>
		/// Nothing is checked or filled in after loading, so arrays missing from a file stay null.
		/// </summary>
		public void OnXmlDeserialization(object serializer) {
		}

		public string GetStringOfScreensAndTiles() {
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"Console Hardware Config:");
			// Null and empty arrays both print "No Screens".
			if (Screens == null || !Screens.Any()) stringBuilder.AppendLine("No Screens");
			else foreach (var screenConfig in Screens) {
					stringBuilder.AppendLine("Screen:");
					stringBuilder.AppendFormat("    Row {0}{1}", screenConfig.Row, System.Environment.NewLine);
					stringBuilder.AppendFormat("    Column {0}{1}", screenConfig.Column, System.Environment.NewLine);
					stringBuilder.AppendFormat("    Type {0}{1}", screenConfig.ScreenType, System.Environment.NewLine);
				}
			
			// Null and empty tile arrays both print "No Tiles".
			if (Tiles == null || !Tiles.Any()) stringBuilder.AppendLine("No Tiles");
			else foreach (var tile in Tiles) {
				stringBuilder.AppendLine("Tile:");
				stringBuilder.AppendFormat("    Row {0}{1}", tile.Row, Environment.NewLine);
				stringBuilder.AppendFormat("    Column {0}{1}", tile.Column, Environment.NewLine);
				stringBuilder.AppendFormat("    Name \"{0}\"{1}", tile.Name, Environment.NewLine);
				stringBuilder.AppendFormat("    Id {0}{1}", tile.HexId, Environment.NewLine);
				stringBuilder.AppendFormat("    Type {0}{1}", tile.TileType, Environment.NewLine);
			}
			if (FollowDetailTileId != null) {
				// The format "x4" writes lowercase hex padded to at least four digits, so an id of
				// 26 prints as 0x001a.
				stringBuilder.AppendFormat("Follow Detail Tile ID: 0x{0:x4}{1}", FollowDetailTileId, Environment.NewLine);
			} else {
				stringBuilder.AppendLine("Follow Detail Tile ID: not set");
			}
			return stringBuilder.ToString();
		}
	}
}
