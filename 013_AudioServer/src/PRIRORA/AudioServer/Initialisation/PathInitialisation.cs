using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Initialisation
{
    /// <summary>
    /// The server's "Paths" step: builds every path of the path regularities that the paths settings file
    /// lists, each with the processing block types the file gives that regularity, and hands them to the path
    /// store, the "Path Store" step's DiskLoader (the one PathBuilder), each regularity as it is built. No file
    /// gives the path layout: it is read from SettingsFileName (the regular counts come from NetworkTypes'
    /// ranges file, AssignerRegularityHelper).
    /// </summary>
    public class PathInitialisation
    {
        /// <summary>
        /// One "regularity = block type, block type, ..." a line, in the order the regularities are built;
        /// '#' starts a comment.
        /// </summary>
        public const string SettingsFileName = "PathInitialisation.cfg";

        private sealed class FilePathConfig : PathConfig
        {
            private readonly Dictionary<AssignerRegularity, IReadOnlyList<Path.ProcessingBlockType>> m_blocks;

            public FilePathConfig(Dictionary<AssignerRegularity, IReadOnlyList<Path.ProcessingBlockType>> blocks)
            {
                m_blocks = blocks;
            }

            public override IReadOnlyList<Path.ProcessingBlockType> GetProcessingBlockTypesIncluded(AssignerRegularity regularity)
            {
                IReadOnlyList<Path.ProcessingBlockType> blocks;
                m_blocks.TryGetValue(regularity, out blocks);
                return blocks;
            }
        }

        private sealed class FileBlockBuilder : PathProcessingBlockBuilder
        {
            public FileBlockBuilder(PathConfig pathConfig) : base(pathConfig) { }
        }

        /// <summary>
        /// The settings file in the config folder (SystemFilePaths.ConfigFileDir), else the copy that ships
        /// beside this assembly.
        /// </summary>
        public static string SettingsFilePath
        {
            get
            {
                if (SystemFilePaths.ProductFileStructureKnown)
                {
                    string configured = System.IO.Path.Combine(SystemFilePaths.ConfigFileDir, SettingsFileName);
                    if (System.IO.File.Exists(configured))
                    {
                        return configured;
                    }
                }
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(PathInitialisation).Assembly.Location), SettingsFileName);
            }
        }

        /// <summary>
        /// Registers the paths' block builder on the file's block lists, then builds the file's regularities
        /// in its order, each timed under initTimer and handed to DiskLoader once built; formats are applied
        /// after every regularity is built, as a format can span sibling paths.
        /// </summary>
        public void CreatePaths(InitTimer initTimer)
        {
            var blocks = new Dictionary<AssignerRegularity, IReadOnlyList<Path.ProcessingBlockType>>();
            var pathRegularities = new List<AssignerRegularity>();
            foreach (string line in System.IO.File.ReadAllLines(SettingsFilePath))
            {
                string[] setting = line.Split('#')[0].Split('=');
                if (setting.Length == 2)
                {
                    var regularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), setting[0].Trim());
                    blocks[regularity] = setting[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(name => (Path.ProcessingBlockType)Enum.Parse(typeof(Path.ProcessingBlockType), name.Trim()))
                        .ToList();
                    pathRegularities.Add(regularity);
                }
            }

            Path.RegisterProcessingBlockBuilder(new FileBlockBuilder(new FilePathConfig(blocks)));
            var pathStore = global::AudioServer.DiskLoader.IncreaseProject;
            var store = new SimplePathStore();
            foreach (var regularity in pathRegularities)
            {
                InitTimer.Init(initTimer, $"Creating {regularity} Paths", () =>
                {
                    foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
                        store.StorePath(new Path(regularity, regular));
                });
                pathStore.InsertControl(regularity, store);
            }

            InitTimer.Init(initTimer, "Formatting Paths", () =>
            {
                foreach (var regularity in pathRegularities)
                {
                    foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
                    {
                        if (store.FindPath(regularity, regular).GetProcessingBlock(Path.ProcessingBlockType.FormatBlock)
                            is IAppliesPathFormat appliesFormat)
                        {
                            appliesFormat.ApplyLatestFormat(Common.AudioUtils.FormatChangeType.Init);
                        }
                    }
                }
            });
        }
    }
}
