using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.OracleAudioServer.Presets
{
    /// <summary>
    /// A class to store an object that holds the versioning and compatibility information for a preset.
    /// </summary>
    public class PresetVersionMetadata
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PresetVersionMetadata(Model model, string swVerStr, int majorVer, int minorVer)
        {
            // The model is stored as its enum name text rather than the enum value, so a preset
            // records the name even if the enum's numeric values change; renaming a member changes
            // what later comparisons see.
            ModelStr = model.ToString();
            // The software version is kept as given, with no parsing or null check.
            SoftwareVersionStr = swVerStr;
            DataMajorVersion = majorVer;
            DataMinorVersion = minorVer;
        }

        /// <summary>
        /// string for the model of the preset
        /// </summary>
        public string ModelStr { get; private set; }

        /// <summary>
        /// String for the software version of the preset
        /// </summary>
        public string SoftwareVersionStr { get; private set; }

        /// <summary>
        /// Numeric value for the data preset version
        /// </summary>
        public int DataMajorVersion { get; private set; }

        /// <summary>
        /// Numeric value for the data preset version
        /// </summary>
        public int DataMinorVersion { get; private set; }

    }
}
