using System.Collections.Generic;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The preset file suffix of each path regularity (a path preset is saved as "name" + suffix + ".preset").
    /// No file gives the suffixes: they are read from SettingsFileName.
    /// </summary>
    public static class PresetPathRegularityHelper
    {
        /// <summary>
        /// One "regularity = suffix" a line, '#' starting a comment; every suffix stands for one regularity.
        /// </summary>
        public const string SettingsFileName = "PresetPathRegularitySuffixes.cfg";

        /// <summary>
        /// The settings file in the config folder (SystemFilePaths.ConfigFileDir), else the copy that ships
        /// beside this assembly.
        /// </summary>
        public static string SettingsFilePath
        {
            get
            {
                if (PRIRORA.UtilsLib.SystemFilePaths.ProductFileStructureKnown)
                {
                    string configured = System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, SettingsFileName);
                    if (System.IO.File.Exists(configured))
                    {
                        return configured;
                    }
                }
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(PresetPathRegularityHelper).Assembly.Location), SettingsFileName);
            }
        }

        /// <summary>
        /// The file's table turned round: suffix to regularity.
        /// </summary>
        public static Dictionary<string, AssignerRegularity> MakeReverseLookup()
        {
            return PRIRORA.UtilsLib.DictionaryHelperFunctions.MakeReverseLookup(ReadSuffixes(), false);
        }

        /// <summary>
        /// The regularity's preset file suffix, as the settings file gives it.
        /// </summary>
        public static string PresetFileSuffix(this AssignerRegularity regularity)
        {
            return ReadSuffixes()[regularity];
        }

        /// <summary>
        /// The file name filters of a section's presets for the regularity: its suffix followed by the section's.
        /// </summary>
        public static List<string> PresetFileSuffix(this AssignerRegularity regularity, string sectionSuffix)
        {
            return new List<string> { regularity.PresetFileSuffix() + sectionSuffix };
        }

        private static Dictionary<AssignerRegularity, string> ReadSuffixes()
        {
            var suffixes = new Dictionary<AssignerRegularity, string>();
            foreach (string line in System.IO.File.ReadAllLines(SettingsFilePath))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    suffixes[(AssignerRegularity)System.Enum.Parse(typeof(AssignerRegularity), setting[0].Trim())] = setting[1].Trim();
                }
            }
            return suffixes;
        }
    }
}
