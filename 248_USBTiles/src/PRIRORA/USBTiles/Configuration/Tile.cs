using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DeviceManagement.IO.Faders;

namespace PRIRORA.USBTiles.Configuration
{
    public class Tile
    {
        public Tile()
        {
            LcdDisplaySettings = new List<LcdDisplaySetting>();
            FaderCalibration = new List<FaderCalibrationConfiguration>();
        }
        
        /// <summary>
        /// Used internally to properly distinguish a brand new tile from one we've already seen
        /// </summary>
        public bool WasPreviouslyDetected {get; set;}
        
        /// <summary>
        /// Potentially empty if we've never seen this serial
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// Storing display settings for an LCD
        /// </summary>
        public List<LcdDisplaySetting> LcdDisplaySettings { get; }
        /// <summary>
        /// List of fader calibrations, note that the min and max positions to use are absolute
        /// We could have introduced a tile-level min and max for all faders and have each fader calibration relative to that.
        /// </summary>
        public List<FaderCalibrationConfiguration> FaderCalibration { get; }

        /// <summary>
        /// Never returns null: a missing index gets a default-contrast entry that is added to the
        /// list, so later lookups return the same object.
        /// </summary>
        public LcdDisplaySetting GetLcdContrastSetting(int lcdIndex)
        {
            var lcdSetting = LcdDisplaySettings.FirstOrDefault(setting => setting.Index == lcdIndex);
            if (lcdSetting != null)
            {
                return lcdSetting;   
            }

            lcdSetting = new LcdDisplaySetting(lcdIndex);
            
            LcdDisplaySettings.Add(lcdSetting);

            return lcdSetting;
        }
        
        /// <summary>
        /// Never returns null: a missing fader gets a full-range entry that is added to the list
        /// and kept for later lookups.
        /// </summary>
        public FaderCalibrationConfiguration GetFaderCalibrationConfiguration(int faderIndex)
        {
            var faderCalibrationConfig = FaderCalibration.FirstOrDefault(config => config.Index == faderIndex);
            
            if (faderCalibrationConfig != null)
            {
                return faderCalibrationConfig;   
            }

            faderCalibrationConfig = new FaderCalibrationConfiguration(faderIndex);
            
            FaderCalibration.Add(faderCalibrationConfig);

            return faderCalibrationConfig;
        }
    }
}
