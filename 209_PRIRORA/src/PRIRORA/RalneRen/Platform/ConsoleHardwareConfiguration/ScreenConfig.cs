/*
 * Screen placement for XML: its type plus a row and column.
 */
namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	using PRIRORA.NetworkTypes;
	using System;
	using System.Xml.Serialization;

	[Serializable]
	public class ScreenConfig
	{
		public ScreenConfig()
		{
		}

		public ScreenConfig(ScreenType screenType, int row, int column)
		{
			this.ScreenType = screenType;
			Row = row;
			Column = column;
		}

		[XmlIgnore]
		public ScreenType ScreenType { get; set; }

		/// <summary>
		/// The XML element holds the enum name. Enum.Parse is case-sensitive and throws on an
		/// unknown name, so the whole deserialization fails.
		/// </summary>
		[XmlElement("ScreenType")]
		public string ScreenTypeString
		{
			get => ScreenType.ToString();
			set => this.ScreenType = (ScreenType)Enum.Parse(typeof(ScreenType), value);
		}

		public int Row { get; set; }

		public int Column { get; set; }

		public override string ToString()
		{
			return string.Format("Type {0}, row {1}, column {2}", this.ScreenType, Row, Column);
		}
	}
}
