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
    /// The server's "Paths" step: registers the server's block builder (TeltanexSerializer on FunctionContext's
    /// block lists) and makes the paths of the path regularities that the paths settings file lists, in the path
    /// store, the "Path Store" step's DiskLoader (the one PathBuilder): a master regularity (one with a DSP-side
    /// regularity, AssignerRegularityHelper.IsMasterRegularity) gets its formatted paths (DiskLoader.ListMemory),
    /// any other is built and handed over as a store (DiskLoader.InsertControl). No file gives which regularities
    /// the server has: they are read from SettingsFileName (the regular counts come from NetworkTypes' ranges file).
    /// </summary>
    public class PathInitialisation
    {
        /// <summary>
        /// One regularity a line, in the order the regularities are made; '#' starts a comment.
        /// </summary>
        public const string SettingsFileName = "PathInitialisation.cfg";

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
        /// Registers the paths' block builder, then makes the file's regularities in its order, each timed under
        /// initTimer and handed to DiskLoader once made; formats are applied after every regularity is made, as a
        /// format can span sibling paths.
        /// </summary>
        public void CreatePaths(InitTimer initTimer)
        {
            var pathRegularities = new List<AssignerRegularity>();
            foreach (string line in System.IO.File.ReadAllLines(SettingsFilePath))
            {
                string setting = line.Split('#')[0].Trim();
                if (setting.Length > 0)
                {
                    pathRegularities.Add((AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), setting));
                }
            }

            Path.RegisterProcessingBlockBuilder(new global::AudioServer.TeltanexSerializer(new global::AudioServer.FunctionContext()));
            var pathStore = global::AudioServer.DiskLoader.IncreaseProject;
            var store = new SimplePathStore();
            foreach (var regularity in pathRegularities)
            {
                if (AssignerRegularityHelper.IsMasterRegularity(regularity))
                {
                    InitTimer.Init(initTimer, $"Creating {regularity} Formatted Paths", () => pathStore.ListMemory(regularity, null));
                    continue;
                }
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
                        if (pathStore.FindPath(regularity, regular)?.GetProcessingBlock(Path.ProcessingBlockType.FormatBlock)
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
