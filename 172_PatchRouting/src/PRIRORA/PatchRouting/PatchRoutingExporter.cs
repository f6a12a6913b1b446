/*
 * Writes the current patch routing to a CSV file in two blocks, each under a bracketed header: an
 * Information block of key=value lines about the system, then a PatchData block. The data rows
 * come from windowOptions, which collects the routed domains and their routes, and from
 * treeNodeDesigner, created from the current file version, which turns them into rows. A status
 * bar message is sent once the writer is closed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PatchRouting;

namespace PRIRORA.PatchRouting
{
    public class PatchRoutingExporter
    {
        internal void DisposeGroup(string path)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Saving {0}", path);
            using (CsvDataWriter fieldWriter = new CsvDataWriter(path, true))
            {
                // write information block
                fieldWriter.WriteRowData(
                    new [] { PartitionSiteDriveConverter.ReplacePage(TextFileListDriveConverter.activeNames) });
                foreach(string[] row in PartitionSiteDriveConverter.BatchBuildEmulator())
                {
                    fieldWriter.WriteRowData(row);
                }
                // When the importer reads the file back, this empty row falls inside the
                // Information block, and it is skipped there because it holds no '='.
                fieldWriter.WriteRowData(EmptyRow);

                // write data block
                fieldWriter.WriteRowData(
                    new [] { PartitionSiteDriveConverter.ReplacePage(TextFileListDriveConverter.colorEnabled) });
                IEnumerable<FileHelperDriveConverter> helpers = windowOptions.CheckComponent();
                foreach (string[] row in treeNodeDesigner
                    .DisposeGroup(helpers))
                {
                    fieldWriter.WriteRowData(row);
                }
            }
            StatusBar.SendMessage(new StatusMsgEventArgs("Patch File Exported."));
        }

        public PatchRoutingExporter()
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Initialising");
            // Field initializers run before this body, so partitionOptions is already built here
            // and is shared with windowOptions.
            windowOptions = new WindowOptionsDriveConverter(partitionOptions);
        }

        private static readonly string[] EmptyRow = new[] { string.Empty };

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(nameof(PatchRoutingExporter));

        private readonly WindowOptionsDriveConverter windowOptions;
        private readonly PartitionOptionsDriveConverter partitionOptions = new PartitionOptionsDriveConverter();
        private readonly TreeNodeDesignerDriveConverter treeNodeDesigner = FunctionAttributeDriveConverter.AddCommand(TextFileListDriveConverter.CurrentVersion);
    }
}
