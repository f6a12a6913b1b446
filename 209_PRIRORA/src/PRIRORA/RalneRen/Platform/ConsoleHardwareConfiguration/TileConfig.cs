/*
 * Tile description for XML: its type, numeric ID, grid position, assigner regularity and name.
 * Enum values are written as their names through string twin properties.
 */
namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	using PRIRORA.NetworkTypes;
	using System;
	using System.Globalization;
	using System.Xml.Serialization;

	[Serializable]
	public class TileConfig
	{
		public const int MaxColumn = 15;

		public TileConfig()
		{
		}

		public TileConfig(TileType tileType, string hexId, int row, int column, AssignerRegularity regularity, int regular, string name)
		{
			this.TileType = tileType;
			// The ID text must be plain hex digits with no 0x prefix: "00ff" gives 255, and a
			// non-hex string throws. For this reason HexId's output cannot be passed back in
			// unchanged.
			this.Id = int.Parse(hexId, NumberStyles.HexNumber);
			this.Row = row;
			this.Column = column;
			this.Regularity = regularity;
			this.Regular = regular;
			this.Name = name;
		}

		public string Name { get; set; }

		public int Id { get; set; }

		/// <summary>
		/// HexId has no setter, so XmlSerializer does not write it, and only Id is stored.
		/// </summary>
		public string HexId
		{
			// Lowercase hex with at least four digits and a 0x prefix: 255 gives "0x00ff".
			get => string.Format("0x{0:x4}", this.Id);
		}

		public int Row { get; set; }

		public int Column { get; set; }

		[XmlIgnore]
		public AssignerRegularity Regularity { get; set; }

		[XmlElement("Regularity")]
		public string RegularityString
		{
			get => Regularity.ToString();
			// Case-sensitive parse; an unknown name throws during deserialization.
			set => this.Regularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), value);
		}

		public int Regular { get; set; }

		[XmlIgnore]
		public TileType TileType { get; set; }

		[XmlElement("TileType")]
		public string TileTypeString
		{
			get => TileType.ToString();
			set => this.TileType = (TileType)Enum.Parse(typeof(TileType), value);
		}

		public override string ToString()
		{
			return string.Format("{0} {1} {2} {3}", this.HexId, this.Regular, this.TileType, Name);
		}
	}
}
