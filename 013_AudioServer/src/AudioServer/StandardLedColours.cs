using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// The colours of the mute master block and of the cut-solo switches. No file of the code gives them: they come
    /// from the settings file StandardLedColours.cfg (the config folder, else the copy beside this assembly).
    /// </summary>
    internal static class StandardLedColours
    {
        public const string SettingsFileName = "StandardLedColours.cfg";

        private static readonly IReadOnlyDictionary<string, LedColourType> settings = ReadSettings();

        public static LedColourType MuteMaster
        {
            get { return settings["MuteMaster"]; }
        }

        public static LedColourType CutSolo
        {
            get { return settings["CutSolo"]; }
        }

        private static IReadOnlyDictionary<string, LedColourType> ReadSettings()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(StandardLedColours).Assembly.Location), SettingsFileName);
            if (SystemFilePaths.ProductFileStructureKnown && System.IO.File.Exists(System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName)))
            {
                path = System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
            }
            var colours = new Dictionary<string, LedColourType>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    colours[setting[0].Trim()] = (LedColourType)System.Enum.Parse(typeof(LedColourType), setting[1].Trim());
                }
            }
            return colours;
        }
    }
}
