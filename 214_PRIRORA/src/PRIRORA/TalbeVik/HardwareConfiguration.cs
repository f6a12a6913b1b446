/*
 * Holds one console hardware layout as XML, with tiles and screens as repeated elements, version,
 * name and model as attributes, and a DSP block. After deserialisation, a description older than
 * version 2 gets its Model from the Name text and a standard DSP variant. OrderedTiles returns a
 * sorted copy of the tiles, and ToString prints a multi-line summary.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Represents hardware configuration
    /// </summary>
    [Serializable]
    [Obsolete("This class is deprecated, please use RalneRen.ConsoleHardwareConfig instead")]
    public class HardwareConfiguration
    {
        /// <summary>
        /// Version written by current descriptions; SetValuesOnDeserialized upgrades anything below
        /// 2.
        /// </summary>
        public const int CurrentVersion = 2;

        // Hardware desciption
        [XmlElement(ElementName = "Tile")]
        public Tile[] Tiles;

        [XmlElement(ElementName = "Screen")]
        public Screen[] Screens;

        /// <summary>
        /// Has no XML attribute, so it serialises as a child element named DSP; the upgrade step
        /// and ToString both dereference it.
        /// </summary>
        public DSP DSP;

        public HardwareConfiguration()
        {
        }

        [XmlAttribute]
        public int Version { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public Model Model { get; set; }

        /// <summary>
        /// Gets the tiles in order.
        /// </summary>
        [XmlIgnore]
        public Tile[] OrderedTiles
        {
            get
            {
                // Copying keeps the sort from reordering the Tiles field itself; a null Tiles
                // array makes ToArray throw.
                var orderedTiles = Tiles.ToArray();
                // Rows sort in descending order and columns ascending within a row: tiles at
                // (row,col) (0,0), (1,1), (1,0) come out as (1,0), (1,1), (0,0).
                Array.Sort(orderedTiles, (x, y) =>
                    {
                        if (x.Row > y.Row)
                        {
                            return -1;
                        }
                        else if (x.Row < y.Row)
                        {
                            return 1;
                        }
                        else if (x.Column < y.Column)
                        {
                            return -1;
                        }
                        else if (x.Column > y.Column)
                        {
                            return 1;
                        }
                        return 0;
                    });

                return orderedTiles;
            }
        }

        [OnDeserialized]
        private void SetValuesOnDeserialized(StreamingContext context)
        {
            // An absent Version attribute leaves it 0, so such files get this upgrade; DSP must be
            // non-null here because its variant is overwritten.
            if (Version < 2)
            {
                // Version 1 hardware description contained a Name field instead of Model
                switch (Name)
                {
                    // Name must match exactly, case included; any other text, or null, falls to
                    // Model.Unknown.
                    case "L500":
                        Model = Model.L500;
                        break;
                    case "L100":
                        Model = Model.L100;
                        break;
                    case "L200":
                        Model = Model.L200;
                        break;
                    case "L300":
                        Model = Model.L300;
                        break;
                    case "L350":
                        Model = Model.L350;
                        break;
                    case "L550":
                        Model = Model.L550;
                        break;
                    default:
                        Model = Model.Unknown;
                        break;
                }

                // Version 1 hardware descriptions all used same variant
                DSP.HardwareVariant = TileHardwareVariant.Standard;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // A null Name prints as empty, but a missing DSP, Tiles or Screens throws.
            sb.AppendFormat("Name={0}", Name); sb.AppendLine();
            sb.AppendFormat("DSP TotalAvailableResource={0}", DSP.TotalAvailableResource); sb.AppendLine();
            sb.AppendLine("Tiles:");
            // All tiles go on one line, each after a space, as " Master
            // Tile::id=0201:row=1:col=2".
            Tiles.ToList().ForEach(x => sb.AppendFormat(" {0}::id={1}:row={2}:col={3}", x.Name, x.HexID, x.Row, x.Column));
            sb.AppendLine();
            sb.AppendLine("Screens:");
            Screens.ToList().ForEach(x => sb.AppendFormat(" row={0}:col={1}", x.Row, x.Column));
            sb.AppendLine();

            return sb.ToString();
        }
    }
}
