namespace PRIRORA.DeviceManagement
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;

    using PRIRORA.DeviceManagement.IO.Faders;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.DisplayUtils;

    #region Classes

    #region Config

    /// <summary>
    /// Configuration file made up of Tile objects.
    /// </summary>
    /// <seealso cref="PRIRORA.UtilsLib.FileSerializableObject{PRIRORA.DeviceManagement.TileConfiguration}" />
    public class TileConfiguration : FileSerializableObject<TileConfiguration>
    {
        /// <summary>
        /// Tiles is get-only, so it is filled in place; the list exists before any lookup, and
        /// lookups on a new configuration find nothing and return null.
        /// </summary>
        public TileConfiguration()
        {
            Tiles = new List<Tile>();
        }

        #region Public properties

        public List<Tile> Tiles { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets all the calibration settings for the fader on the serial tile
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <returns></returns>
        public List<FaderCalibrationConfiguration> GetFaderCalibrationForSerial(string serial)
        {
            // Returns the tile's own list, not a copy, so changes made by the caller land in this
            // configuration. Null means no tile has this serial, which is different from an empty
            // list.
            var tile = GetTileFromSerial(serial);
            if (tile != null)
            {
                return tile.FaderCalibration;
            }
            return null;
        }

        /// <summary>
        /// Gets the tile from it's serial number
        /// </summary>
        /// <param name="serial">The serial string description</param>
        /// <returns></returns>
        public Tile GetTileFromSerial(string serial)
        {
            // Linear scan in insertion order, ignoring case, so "ab12" and "AB12" name the same
            // tile. If two tiles share a serial, the first one wins.
            foreach (var tile in Tiles)
            {
                if (string.Equals(tile.Serial, serial, System.StringComparison.OrdinalIgnoreCase))
                {
                    return tile;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets or creates a tile configuration matching the supplied serial
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <returns></returns>
        public Tile GetOrCreateTileConfigFromSerial(string serial)
        {
            // Adds a tile only on a miss, so repeated calls with the same serial never create
            // duplicates. The new tile has empty settings lists.
            var tile = GetTileFromSerial(serial);
            if (tile == null)
            {
                tile = new Tile {Serial = serial};
                Tiles.Add(tile);
            }
            return tile;
        }

        #endregion
    }

    public class Tile
    {
        public Tile()
        {
            LcdDisplaySettings = new List<LcdDisplaySetting>();
            FaderCalibration = new List<FaderCalibrationConfiguration>();
        }

        /// <summary>
        /// Runtime-only flag; XmlIgnore keeps it out of the saved file, so it is false on every
        /// loaded tile.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool WasPreviouslyDetected { get; set; }

        public string Serial { get; set; }

        public List<LcdDisplaySetting> LcdDisplaySettings { get; }

        public List<FaderCalibrationConfiguration> FaderCalibration { get; }

        /// <summary>
        /// Gets LCD contrast settings for a specific LCD panel. If none exist, an empty element is created and returned.
        /// </summary>
        /// <param name="lcdIndex">Index of the LCD panel whose contrast setting to get</param>
        /// <returns></returns>
        public LcdDisplaySetting GetLcdContrastSetting(int lcdIndex)
        {
            // Lookup is by the stored Index, not by list position. A missing index is added with
            // default contrast, so merely reading a setting grows the list.
            var element = LcdDisplaySettings.FirstOrDefault(lcdSetting => lcdSetting.Index == lcdIndex);
            if (element == null)
            {
                element = new LcdDisplaySetting(lcdIndex);
                LcdDisplaySettings.Add(element);
            }
            return element;
        }

        /// <summary>
        /// Gets any fader calibration settings for a specific fader. If none exist, an empty element is created and returned.
        /// </summary>
        /// <param name="faderIndex">Index of the fader whose calibration setting to get</param>
        /// <returns></returns>
        public FaderCalibrationConfiguration GetFaderCalibrationConfiguration(int faderIndex)
        {
            // Same get-or-add rule as contrast. A new entry spans the full fader range until
            // limits are changed.
            var element = FaderCalibration.FirstOrDefault(faderCalibrationConfig => faderCalibrationConfig.Index == faderIndex);
            if (element == null)
            {
                element = new FaderCalibrationConfiguration(faderIndex);
                FaderCalibration.Add(element);
            }
            return element;
        }
    }

    #endregion

    #region LCD contrast etc.

    public class LcdDisplaySetting
    {
        /// <summary>
        /// Default LCD display contrast, chosen as being the arithmetic midpoint of a byte
        /// </summary>
        public const int DefaultContrast = 128;

        /// <summary>
        /// The parameterless constructor is there for the XML serializer. It leaves Contrast at 0,
        /// not DefaultContrast, until the file supplies a value.
        /// </summary>
        public LcdDisplaySetting()
        {
        }

        public LcdDisplaySetting(int index, int contrast = DefaultContrast)
        {
            Index = index;
            Contrast = contrast;
        }

        /// <summary>
        /// Gets or sets the index of the LCD panel being described
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets LCD display contrast
        /// </summary>
        public int Contrast { get; set; }
    }

    #endregion

    #region Fader calibration

    public class FaderCalibrationConfiguration
    {
        /// <summary>
        /// The serializer uses this constructor. It leaves both limits at 0 rather than the
        /// controller's full range.
        /// </summary>
        public FaderCalibrationConfiguration()
        {
        }

        public FaderCalibrationConfiguration(int index)
        {
            Index = index;
            // Defaults to the controller's whole physical travel, so a fader with no saved limits
            // is not restricted.
            MinPhysicalPositionToUse = FaderController.MinFaderPosition;
            MaxPhysicalPositionToUse = FaderController.MaxFaderPosition;
        }

        public int Index { get; set; }

        public int MinPhysicalPositionToUse { get; set; }

        public int MaxPhysicalPositionToUse { get; set; }

        public override string ToString()
        {
            {
                return string.Format("Fader {0} ranges from {1} to {2}", Index, MinPhysicalPositionToUse, MaxPhysicalPositionToUse);
            }
        }
    }

    #endregion

    #endregion

}
