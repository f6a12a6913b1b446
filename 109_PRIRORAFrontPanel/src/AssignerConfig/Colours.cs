// The effects function panel's selector colours that FXGroupSharedFunctions names
// and no file holds. The shades are LED colours; no file gives which LED colour each one is, so they are read
// from the settings file FxPageColours.cfg (config folder, else beside this assembly): one "NAME Colour" a line,
// '#' starting a comment.
using System;
using System.Collections.Generic;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal static class Colours
    {
        public const string ColoursFileName = "FxPageColours.cfg";

        private static readonly Dictionary<string, LedColourType> s_colours = ReadColours();

        public static readonly LedColourType NONE = s_colours["NONE"];
        public static readonly LedColourType BLUE_NORMAL = s_colours["BLUE_NORMAL"];
        public static readonly LedColourType BLUE_DARK = s_colours["BLUE_DARK"];
        public static readonly LedColourType BURGUNDY_NORMAL = s_colours["BURGUNDY_NORMAL"];
        public static readonly LedColourType BURGUNDY_DARK = s_colours["BURGUNDY_DARK"];
        public static readonly LedColourType GREEN_NORMAL = s_colours["GREEN_NORMAL"];
        public static readonly LedColourType GREEN_DARK = s_colours["GREEN_DARK"];
        public static readonly LedColourType YELLOW_NORMAL = s_colours["YELLOW_NORMAL"];
        public static readonly LedColourType YELLOW_DARK = s_colours["YELLOW_DARK"];
        public static readonly LedColourType ORANGE_DARK = s_colours["ORANGE_DARK"];

        private static Dictionary<string, LedColourType> ReadColours()
        {
            string path = SystemFilePaths.ProductFileStructureKnown ? Path.Combine(SystemFilePaths.ConfigFileDir, ColoursFileName) : null;
            if (path == null || !File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(Colours).Assembly.Location), ColoursFileName);
            }
            var colours = new Dictionary<string, LedColourType>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    colours[parts[0]] = (LedColourType)Enum.Parse(typeof(LedColourType), parts[1]);
                }
            }
            return colours;
        }
    }
}
