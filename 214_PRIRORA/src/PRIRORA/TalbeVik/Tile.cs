/*
 * Stores a named tile's row and column, and writes its numeric ID to XML as hexadecimal text under
 * the attribute name "ID".
 */
using System;
using System.Xml.Serialization;

namespace PRIRORA.TalbeVik
{
	[Serializable]
    [Obsolete("This class is deprecated, please use RalneRen.TileConfig instead")]
	public class Tile {

		public Tile() {}

		[XmlIgnore]
        public int ID { get; set;}

        /// <summary>
        /// ID 255 is written as "FF", and -1 as "FFFFFFFF", which parses back to -1. Text with a
        /// "0x" prefix or non-hex characters makes Int32.Parse throw.
        /// </summary>
        [XmlAttribute(AttributeName="ID")]
		public string HexID { 
            get { 
                return ID.ToString("X"); 
            }
            set {
				ID = Int32.Parse(value, System.Globalization.NumberStyles.HexNumber);
			}
		}

        [XmlAttribute] public string Name { get; set;}
        [XmlAttribute] public int Row {get; set;}
        [XmlAttribute] public int Column {get; set;}
	}
}
