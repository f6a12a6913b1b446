using System;
using PRIRORA.DeviceManagement.IO.Faders;

namespace PRIRORA.USBTiles.Configuration
{
    /// <summary>
    /// This structure has a range of absolute positions for one particular fader
    /// </summary>
    public class FaderCalibrationConfiguration
    {
        /// <summary>
        /// The parameterless constructor leaves both limits at zero; only the indexed constructor
        /// starts at the full controller range.
        /// </summary>
        public FaderCalibrationConfiguration()
        {
            
        }

        public FaderCalibrationConfiguration(int index)
        {
            Index = index;
            MinPhysicalPositionToUse = FaderController.MinFaderPosition;
            MaxPhysicalPositionToUse = FaderController.MaxFaderPosition;
        }
        /// <summary>
        /// index of the fader
        /// </summary>
        public int Index { get; set; }
        
        /// <summary>
        /// The minimum physical position of the fader to use, will be mapped to minimum logical position
        /// </summary>
        public int MinPhysicalPositionToUse { get; set; }
        
        /// <summary>
        /// The maximum physical position of the fader to use, will be mapped to maximum logical position
        /// </summary>
        public int MaxPhysicalPositionToUse { get; set; }

        public override string ToString()
        {
            return String.Format("Fader {0} ranges from {1} to {2}", Index, MinPhysicalPositionToUse,
                MaxPhysicalPositionToUse);
        }
    }
}
