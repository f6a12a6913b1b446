using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The console configuration's tables of path types. The regularity of each type is the one
    /// its name gives; the standard configurable regularities are those whose slave limits 109's
    /// console configuration groups register. What no file gives (which types can lose their DSP,
    /// which are edited path by path, which take new paths, the formats a type is restricted to or barred from) is read
    /// from the settings file ConsoleConfiguration.cfg, as are the pools' path types, the pools
    /// displayed and the collection blocks per product family. Written from its callers
    /// (PathTypeDetailsViewModel, PathInstanceViewModel, BackingDataPathPoolViewModel,
    /// ConsoleConfigBackingData, ConsoleConfigurationViewModel, PathCollectionBlockViewModel).
    /// </summary>
    public static class ConsoleConfigurationUtils
    {
        /// <summary>The console's DSP path pools (the names their callers use).</summary>
        public enum PathPoolName
        {
            DSP,
            Full
        }

        /// <summary>The blocks the console configuration screen shows its path collections in.</summary>
        public enum PathCollectionsBlockName
        {
            Standard,
            Other,
            Matrices
        }

        /// <summary>
        /// "Key = value, value" a line, '#' starting a comment: "DspApplicable", "CreatePaths" and
        /// "EditSeparatePaths" list PathTypeName members, "Restricted.type" and "Blacklisted.type"
        /// list FormatName members, "FormatsPageSize" is FormatUtilities' page size, "PoolControls.pool"
        /// is the name prefix of a path pool's count controls.
        /// </summary>
        public const string PathTypesFileName = "ConsoleConfiguration.cfg";

        private static readonly Lazy<Dictionary<string, string[]>> s_pathTypeSettings =
            new Lazy<Dictionary<string, string[]>>(ReadPathTypeSettings);

        public static readonly Dictionary<PathTypeName, AssignerRegularity> PathTypeRegularityByName =
            new Dictionary<PathTypeName, AssignerRegularity>
            {
                { PathTypeName.Channel, AssignerRegularity.PerChan },
                { PathTypeName.Stem, AssignerRegularity.PerStem },
                { PathTypeName.Aux, AssignerRegularity.PerAux },
                { PathTypeName.Master, AssignerRegularity.PerMaster },
                { PathTypeName.DryChannel, AssignerRegularity.PerDryChan },
                { PathTypeName.DryStem, AssignerRegularity.PerDryStem },
                { PathTypeName.DryAux, AssignerRegularity.PerDryAux },
                { PathTypeName.DryMaster, AssignerRegularity.PerDryMaster },
                { PathTypeName.VCA, AssignerRegularity.PerVca },
                { PathTypeName.SoloChannel, AssignerRegularity.PerSoloChan },
                { PathTypeName.Osc, AssignerRegularity.PerOscControlPath },
                { PathTypeName.MatrixOutputs, AssignerRegularity.PerMatrixChan },
            };

        public static readonly AssignerRegularity[] StandardConfigurablePaths =
        {
            AssignerRegularity.PerChan,
            AssignerRegularity.PerDryChan,
            AssignerRegularity.PerAux,
            AssignerRegularity.PerDryAux,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerDryStem,
            AssignerRegularity.PerMaster,
            AssignerRegularity.PerDryMaster,
            AssignerRegularity.PerRack,
            AssignerRegularity.PerMatrix
        };

        public static IEnumerable<PathTypeName> TypesDspIsApplicable
        {
            get { return Setting<PathTypeName>("DspApplicable"); }
        }

        public static IEnumerable<PathTypeName> TypeCollectionsCanCreatePaths
        {
            get { return Setting<PathTypeName>("CreatePaths"); }
        }

        public static IEnumerable<PathTypeName> TypeCollectionsCanEditSeparatePaths
        {
            get { return Setting<PathTypeName>("EditSeparatePaths"); }
        }

        /// <summary>"LiveDisplayedPools": the pools the Live family's screen shows.</summary>
        public static IEnumerable<PathPoolName> LiveDisplayedPathPools
        {
            get { return Setting<PathPoolName>("LiveDisplayedPools"); }
        }

        /// <summary>"BroadcastDisplayedPools": the pools the broadcast family's screen shows.</summary>
        public static IEnumerable<PathPoolName> BroadcastDisplayedPathPools
        {
            get { return Setting<PathPoolName>("BroadcastDisplayedPools"); }
        }

        /// <summary>"LiveBlock.block": the path types of each collection block of the Live family.</summary>
        public static Dictionary<PathCollectionsBlockName, PathTypeName[]> LivePathTypesToCollectionBlockMap
        {
            get { return BlockMap("LiveBlock."); }
        }

        /// <summary>"BroadcastBlock.block": the path types of each collection block of the broadcast family.</summary>
        public static Dictionary<PathCollectionsBlockName, PathTypeName[]> BroadcastPathTypesToCollectionBlockMap
        {
            get { return BlockMap("BroadcastBlock."); }
        }

        /// <summary>"Pool.pool": the path types that draw on each path pool.</summary>
        public static Dictionary<PathPoolName, PathTypeName[]> PathTypesToPathPoolMap()
        {
            return Enum.GetValues(typeof(PathPoolName)).Cast<PathPoolName>()
                .ToDictionary(pool => pool, pool => Setting<PathTypeName>("Pool." + pool).ToArray());
        }

        /// <summary>
        /// The console's path types: OSC control paths only where the console supports OSC control,
        /// matrix outputs only where it has matrices.
        /// </summary>
        public static IEnumerable<PathTypeName> AllPathTypeNames()
        {
            return Enum.GetValues(typeof(PathTypeName)).Cast<PathTypeName>()
                .Where(name => (name != PathTypeName.Osc || global::Options.Options.SupportsOscControl)
                    && (name != PathTypeName.MatrixOutputs || global::Options.Options.HasMatrices));
        }

        private static Dictionary<PathCollectionsBlockName, PathTypeName[]> BlockMap(string keyPrefix)
        {
            return Enum.GetValues(typeof(PathCollectionsBlockName)).Cast<PathCollectionsBlockName>()
                .Where(block => SettingValues(keyPrefix + block).Length > 0)
                .ToDictionary(block => block, block => Setting<PathTypeName>(keyPrefix + block).ToArray());
        }

        public static IEnumerable<FormatName> GetRestrictedFormatsForPathTypeName(PathTypeName pathTypeName)
        {
            return Setting<FormatName>("Restricted." + pathTypeName);
        }

        public static IEnumerable<FormatName> GetBlacklistedFormatsForPathTypeName(PathTypeName pathTypeName)
        {
            return Setting<FormatName>("Blacklisted." + pathTypeName);
        }

        /// <summary>
        /// The settings file in the config folder (SystemFilePaths.ConfigFileDir), else the copy that
        /// ships beside this assembly.
        /// </summary>
        private static string PathTypesFilePath
        {
            get
            {
                if (SystemFilePaths.ProductFileStructureKnown)
                {
                    string configured = Path.Combine(SystemFilePaths.ConfigFileDir, PathTypesFileName);
                    if (File.Exists(configured)) return configured;
                }
                return Path.Combine(Path.GetDirectoryName(typeof(ConsoleConfigurationUtils).Assembly.Location), PathTypesFileName);
            }
        }

        private static IEnumerable<T> Setting<T>(string key) where T : struct
        {
            return SettingValues(key).Select(value => (T)Enum.Parse(typeof(T), value)).ToArray();
        }

        internal static string[] SettingValues(string key)
        {
            string[] values;
            return s_pathTypeSettings.Value.TryGetValue(key, out values) ? values : new string[0];
        }

        private static Dictionary<string, string[]> ReadPathTypeSettings()
        {
            var settings = new Dictionary<string, string[]>();
            foreach (string line in File.ReadAllLines(PathTypesFilePath))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length != 2) continue;
                settings[setting[0].Trim()] = setting[1].Split(',').Select(value => value.Trim()).Where(value => value.Length > 0).ToArray();
            }
            return settings;
        }
    }
}
