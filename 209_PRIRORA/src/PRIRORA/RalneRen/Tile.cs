/*
 * Describes a named tile at a row and column for XML serialization, obsolete in favour of
 * TileConfig.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml.Serialization;

namespace PRIRORA.RalneRen {
    [System.Obsolete("This class is deprecated, please use RalneRen.TileConfig instead")]
    [Serializable()]
    public class Tile {
        public Tile() { }

        /// <summary>
        /// ID is kept out of the XML and reaches it only as hexadecimal through HexID.
        /// </summary>
        [XmlIgnore()]
        public int ID { get; set; }

        /// <summary>
        /// ID 255 is written as "FF" and read back as 255; -1 round-trips as "FFFFFFFF", and
        /// malformed text throws.
        /// </summary>
        [XmlAttribute("ID")]
        public string HexID {
            get { return ID.ToString("X"); }
            set { ID = int.Parse(value, System.Globalization.NumberStyles.HexNumber); }
        }

        [XmlAttribute()]
        public string Name { get; set; }

        [XmlAttribute()]
        public int Row { get; set; }

        [XmlAttribute()]
        public int Column { get; set; }

    }
}
