using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// The colour tables of the displays. No file gives a colour to any regularity, so the table of
    /// default colours of master regularities is empty, and every regularity takes the default that
    /// its caller asks for.
    /// </summary>
    public static class ColourConstants
    {
        /// <summary>
        /// The colours the aux, stem and master paths' paging is shown in.
        /// </summary>
        public const LedColourType AuxColour = LedColourType.Cyan;
        public const LedColourType StemColour = LedColourType.Green;
        public const LedColourType MasterColour = LedColourType.Red;

        /// <summary>
        /// The colour a bank of paths of a master regularity is shown in, keyed by the regularity.
        /// </summary>
        public static readonly IDictionary<AssignerRegularity, LedColourType> MasterRegularityDefaultColours =
            new Dictionary<AssignerRegularity, LedColourType>();

        /// <summary>
        /// The colours of the DAW control setup block and its HUI and MCU type switches: no file gives
        /// them, so they take the displays' own default.
        /// </summary>
        public static readonly LedColourType DawControlSetupColour = LedColourType.NotSet;
        public static readonly LedColourType DawControlHuiColour = LedColourType.NotSet;
        public static readonly LedColourType DawControlMcuColour = LedColourType.NotSet;

        /// <summary>
        /// The colour of the solo clear functions (the console's solo clear switch, a solo block's clear): no file
        /// gives it, so it takes the displays' own default.
        /// </summary>
        public static readonly LedColourType SoloClearColour = LedColourType.NotSet;

        /// <summary>
        /// The settings file that gives the solo modes' colours (no file of the code gives them): one mode a line,
        /// its SoloMode name and a LedColourType name, '#' starting a comment.
        /// </summary>
        public const string SoloModeColoursFileName = "SoloModeColours.cfg";

        /// <summary>
        /// The colour of a solo mode's functions; NotSet for a mode the settings file does not list. Read from the
        /// config folder (SystemFilePaths.ConfigFileDir), else from the copy beside this assembly.
        /// </summary>
        public static LedColourType GetSoloModeColour(SoloMode mode)
        {
            LedColourType colour;
            return s_soloModeColours.Value.TryGetValue(mode, out colour) ? colour : LedColourType.NotSet;
        }

        private static readonly System.Lazy<IDictionary<SoloMode, LedColourType>> s_soloModeColours =
            new System.Lazy<IDictionary<SoloMode, LedColourType>>(ReadSoloModeColours);

        private static IDictionary<SoloMode, LedColourType> ReadSoloModeColours()
        {
            string path = PRIRORA.UtilsLib.SystemFilePaths.ProductFileStructureKnown
                ? System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, SoloModeColoursFileName)
                : null;
            if (path == null || !System.IO.File.Exists(path))
            {
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ColourConstants).Assembly.Location), SoloModeColoursFileName);
            }
            var colours = new Dictionary<SoloMode, LedColourType>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string[] fields = line.Split('#')[0].Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 2)
                {
                    colours[(SoloMode)System.Enum.Parse(typeof(SoloMode), fields[0])] = (LedColourType)System.Enum.Parse(typeof(LedColourType), fields[1]);
                }
            }
            return colours;
        }

        /// <summary>
        /// The settings file that gives the cue edit groups' colours (no file of the code gives them): one
        /// colour a line, groups 1, 2, ... in order, '#' starting a comment.
        /// </summary>
        public const string EditGroupLedColoursFileName = "EditGroupLedColours.cfg";

        /// <summary>
        /// The cue edit groups' colours, indexed by group id; group 0 (no group) is NotSet. Read from the
        /// config folder (SystemFilePaths.ConfigFileDir), else from the copy beside this assembly.
        /// </summary>
        public static IReadOnlyList<LedColourType> EditGroupLedColours
        {
            get { return s_editGroupLedColours.Value; }
        }

        private static readonly System.Lazy<IReadOnlyList<LedColourType>> s_editGroupLedColours =
            new System.Lazy<IReadOnlyList<LedColourType>>(ReadEditGroupLedColours);

        private static IReadOnlyList<LedColourType> ReadEditGroupLedColours()
        {
            string path = PRIRORA.UtilsLib.SystemFilePaths.ProductFileStructureKnown
                ? System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, EditGroupLedColoursFileName)
                : null;
            if (path == null || !System.IO.File.Exists(path))
            {
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ColourConstants).Assembly.Location), EditGroupLedColoursFileName);
            }
            var colours = new List<LedColourType> { LedColourType.NotSet };
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string name = line.Split('#')[0].Trim();
                if (name.Length > 0)
                {
                    colours.Add((LedColourType)System.Enum.Parse(typeof(LedColourType), name));
                }
            }
            return colours;
        }

        /// <summary>
        /// The settings file that gives the colours of the setup pages' object rows (the DAW control setup
        /// page's DAW rows; no file of the code gives them): one colour a line, rows 0, 1, ... in order,
        /// '#' starting a comment.
        /// </summary>
        public const string SetupObjectRowColoursFileName = "SetupObjectRowColours.cfg";

        /// <summary>
        /// The setup pages' object row colours, indexed by row. Read from the config folder
        /// (SystemFilePaths.ConfigFileDir), else from the copy beside this assembly.
        /// </summary>
        public static IReadOnlyList<LedColourType> SetupObjectRowColourTypes
        {
            get { return s_setupObjectRowColourTypes.Value; }
        }

        private static readonly System.Lazy<IReadOnlyList<LedColourType>> s_setupObjectRowColourTypes =
            new System.Lazy<IReadOnlyList<LedColourType>>(ReadSetupObjectRowColourTypes);

        private static IReadOnlyList<LedColourType> ReadSetupObjectRowColourTypes()
        {
            string path = PRIRORA.UtilsLib.SystemFilePaths.ProductFileStructureKnown
                ? System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, SetupObjectRowColoursFileName)
                : null;
            if (path == null || !System.IO.File.Exists(path))
            {
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ColourConstants).Assembly.Location), SetupObjectRowColoursFileName);
            }
            var colours = new List<LedColourType>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string name = line.Split('#')[0].Trim();
                if (name.Length > 0)
                {
                    colours.Add((LedColourType)System.Enum.Parse(typeof(LedColourType), name));
                }
            }
            return colours;
        }

        /// <summary>
        /// The colour the paths of a regularity are shown in (its master regularity's default colour);
        /// NotSet, the displays' own default, for a regularity with none.
        /// </summary>
        public static LedColourType GetRegularityColour(AssignerRegularity regularity)
        {
            LedColourType colour;
            return MasterRegularityDefaultColours.TryGetValue(regularity, out colour) ? colour : LedColourType.NotSet;
        }

        /// <summary>
        /// The settings file that gives the rehearse modes' colours (no file of the code gives them): one colour a
        /// line, the console's rehearse mode (0) first, then rehearse groups 1, 2, ... in order, '#' starting a comment.
        /// </summary>
        public const string RehearsalModeColoursFileName = "RehearsalModeColours.cfg";

        /// <summary>
        /// The colour of a rehearse mode's functions: 0 the console's, 1 to 8 the rehearse groups'; NotSet for one
        /// the settings file does not list. Read from the config folder (SystemFilePaths.ConfigFileDir), else from
        /// the copy beside this assembly.
        /// </summary>
        public static LedColourType GetRehearsalModeColour(int group)
        {
            IReadOnlyList<LedColourType> colours = s_rehearsalModeColours.Value;
            return group >= 0 && group < colours.Count ? colours[group] : LedColourType.NotSet;
        }

        private static readonly System.Lazy<IReadOnlyList<LedColourType>> s_rehearsalModeColours =
            new System.Lazy<IReadOnlyList<LedColourType>>(ReadRehearsalModeColours);

        private static IReadOnlyList<LedColourType> ReadRehearsalModeColours()
        {
            string path = PRIRORA.UtilsLib.SystemFilePaths.ProductFileStructureKnown
                ? System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, RehearsalModeColoursFileName)
                : null;
            if (path == null || !System.IO.File.Exists(path))
            {
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ColourConstants).Assembly.Location), RehearsalModeColoursFileName);
            }
            var colours = new List<LedColourType>();
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string name = line.Split('#')[0].Trim();
                if (name.Length > 0)
                {
                    colours.Add((LedColourType)System.Enum.Parse(typeof(LedColourType), name));
                }
            }
            return colours;
        }
    }
}
