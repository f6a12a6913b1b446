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
        /// The colour of the solo clear switches: no file gives it, so it takes the displays' own default.
        /// </summary>
        public static readonly LedColourType SoloClearColour = LedColourType.NotSet;

        /// <summary>
        /// The settings file that gives the rehearse mode colours (no file of the code gives them): one
        /// colour a line, the local rehearse mode (0) then rehearse groups 1, 2, ... in order, '#' starting a comment.
        /// </summary>
        public const string RehearsalModeColoursFileName = "RehearsalModeColours.cfg";

        /// <summary>
        /// The settings file that gives the solo modes' colours (no file of the code gives them): one
        /// colour a line, in the order of <see cref="SoloMode"/>, '#' starting a comment.
        /// </summary>
        public const string SoloModeColoursFileName = "SoloModeColours.cfg";

        private static readonly System.Lazy<IReadOnlyList<LedColourType>> s_rehearsalModeColours =
            new System.Lazy<IReadOnlyList<LedColourType>>(() => ReadColourTable(RehearsalModeColoursFileName));

        private static readonly System.Lazy<IReadOnlyList<LedColourType>> s_soloModeColours =
            new System.Lazy<IReadOnlyList<LedColourType>>(() => ReadColourTable(SoloModeColoursFileName));

        /// <summary>
        /// The colour of a rehearse mode switch: group 0 is the local rehearse mode, 1, 2, ... the rehearse
        /// groups; NotSet for a group the settings file has no line for.
        /// </summary>
        public static LedColourType GetRehearsalModeColour(int group)
        {
            IReadOnlyList<LedColourType> colours = s_rehearsalModeColours.Value;
            return group >= 0 && group < colours.Count ? colours[group] : LedColourType.NotSet;
        }

        /// <summary>
        /// The colour of a solo mode's switches; NotSet for a mode the settings file has no line for.
        /// </summary>
        public static LedColourType GetSoloModeColour(SoloMode mode)
        {
            IReadOnlyList<LedColourType> colours = s_soloModeColours.Value;
            int index = (int)mode;
            return index >= 0 && index < colours.Count ? colours[index] : LedColourType.NotSet;
        }

        private static IReadOnlyList<LedColourType> ReadColourTable(string fileName)
        {
            string path = PRIRORA.UtilsLib.SystemFilePaths.ProductFileStructureKnown
                ? System.IO.Path.Combine(PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, fileName)
                : null;
            if (path == null || !System.IO.File.Exists(path))
            {
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ColourConstants).Assembly.Location), fileName);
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
    }
}
