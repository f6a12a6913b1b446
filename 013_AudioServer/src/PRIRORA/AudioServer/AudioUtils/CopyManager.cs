using AudioServer;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.AssignerLib;

namespace PRIRORA.AudioServer.AudioUtils
{
    /// <summary>
    /// Sets up the two assigner functions that route copy commands to this instance, both on the
    /// Audio1 regularity.
    /// </summary>
    public class CopyManager
    {
        public CopyManager()
        {
            // The objects are not stored here; each keeps a reference back to this manager.
            new PathCopyAssignerFunction("ChannelCopyFunc", AssignerRegularity.PerConsole, 0, 0, this);
            new BusFeedCopyAssignerFunction("BusFeedCopyFunc", AssignerRegularity.PerConsole, 0, 0, this);
        }

        static readonly SeverityTraceSource SourceLogger = new SeverityTraceSource("CopyManager");

        public void Copy(RegularityRegularValueEventArgs src, RegularityRegularValueEventArgs dest, List<AutoSection> autoSections)
        {
            Path srcPath = DiskLoader.IncreaseProject.FindPath(src.Regularity, src.Regular);
            Path destPath = DiskLoader.IncreaseProject.FindPath(dest.Regularity, dest.Regular);
            // Both ends must resolve, or nothing is copied and nothing is logged.
            if (srcPath!=null && destPath!=null) XmlFileManager.OrderResource(srcPath, new List<Path> { destPath }, autoSections);
        }

        /// <summary>
        /// Copies one source path onto several destinations in a single call.
        /// </summary>
        public void Copy(RegularityRegularValueEventArgs src, List<RegularityRegularValueEventArgs> dests, List<AutoSection> autoSections)
        {
            Path srcPath = DiskLoader.IncreaseProject.FindPath(src.Regularity, src.Regular);
            // A destination that does not resolve yields a null in this sequence, which is passed
            // on unfiltered.
            IEnumerable<Path> destPaths = dests.Select(dest => DiskLoader.IncreaseProject.FindPath(dest.Regularity, dest.Regular));
            // Only a missing source skips the copy; it is skipped silently.
            if (srcPath != null) XmlFileManager.OrderResource(srcPath, destPaths, autoSections);
        }

        /// <summary>
        /// Copies the feed from the source bus onto the destination bus for one routing source path
        /// and any paths it expands to.
        /// </summary>
        public void BusFeedCopy(AssignerRegularity routingSourcePathMasterRegularity, int routingSourcePathRegular, AssignerRegularity copySourceBusRegularity, int copySourceBusRegular, AssignerRegularity copyDestBusRegularity, int copyDestBusRegular)
        {
            Path sourcePath = DiskLoader.IncreaseProject.FindPath(routingSourcePathMasterRegularity, routingSourcePathRegular);

            if (sourcePath != null)
            {
                List<Path> paths = new List<Path>();
                paths.Add(sourcePath);
                // A path that is a SelectionResolver also contributes the paths from ProcessLine,
                // after the path itself.
                SelectionResolver expander = sourcePath as SelectionResolver;
                if (expander != null)
                    paths.AddRange(expander.ProcessLine().InsertPath);

                foreach (Path path in paths)
                {
                    // find the Hide & Rename Processing Block
                    PartitionToken partToken = path.GetProcessingBlock(Path.ProcessingBlockType.HideAndRename) as PartitionToken;
                    // Falls back to the router block when no Hide & Rename block is present.
                    if (partToken == null) partToken = path.GetProcessingBlock(Path.ProcessingBlockType.RouterBlock) as PartitionToken;
                    if (partToken == null)
                    {
                        SourceLogger.TraceEvent(TraceEventType.Error, 0, "BusFeedCopy() failed to find Routing Block for path {0}", path);
                        // A path with neither block is logged and skipped, so the remaining paths
                        // are still handled.
                        continue;
                    }

                    // ask Hide & Rename to hide
                    partToken.HideResource(copySourceBusRegularity, copySourceBusRegular, copyDestBusRegularity, copyDestBusRegular);
                }
            }
        }
    }
}
