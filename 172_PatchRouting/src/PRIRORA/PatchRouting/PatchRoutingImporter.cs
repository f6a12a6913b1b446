/*
 * Loads a patch CSV file in the exporter's format and applies its routing. The file is read whole,
 * the Information block is found and its DataVersion entry parsed, the PatchData block is found
 * and copied, and the version must equal the current one. Any failure sends one error to the
 * status bar and the trace, then returns before anything is applied. Only after all checks pass do
 * the rows go through treeNodeDesigner, partitionOptions and templateInvoker in turn.
 */
using PRIRORA.Severity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.StatusBarLib;

using System.Collections.Generic;
using PRIRORA.TalbeVik.Platform.FileSystem;

using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;
using PatchRouting;

namespace PRIRORA.PatchRouting
{
    public class PatchRoutingImporter
    {
        internal void SortVector(string path)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Loading {0}", path);
            CsvDataReader dataReader = new CsvDataReader(path, ",");
            // read raw data
            CsvDataArray rawData = dataReader.ReadDataFromFile();
            if (!rawData.AddCommand(TextFileListDriveConverter.activeNames,
                out ushort infoStart, out ushort infoEnd))
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(
                    "Unable to retrieve Patch File Information block."));
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Unable to retrieve Patch File Information block.");
                return;
            }

            // decode version info
            KeyValuePair<string, string> versionInfo = rawData.CleanAspect(infoStart, infoEnd)
                .FirstOrDefault(entry => entry.Key.Equals(PartitionSiteDriveConverter.activeKeywords));
            if (!PartitionSiteDriveConverter.DeployCommand(versionInfo.Value, out var patchFileVersion))
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(
                    "Unable to retrieve Patch File Version."));
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Unable to retrieve Patch File Version.");
                return;
            }

            // extract CSV Patch data
            if (!rawData.AddCommand(TextFileListDriveConverter.colorEnabled,
                out ushort dataStart, out ushort dataEnd))
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(
                    "Unable to retrieve Patch Data File Version."));
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Unable to retrieve Patch Data File Version.");
                return;
            }

            // When [PatchData] is the last row, dataStart equals the row count and CheckComponent
            // fails with no data.
            if (!rawData.CheckComponent(dataStart, dataEnd,
                out string[][] patchData))
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(
                    "Unable to retrieve CSV Patch Data."));
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Unable to retrieve CSV Patch Data.");
                return;
            }            

            if(!patchFileVersion.Equals(TextFileListDriveConverter.CurrentVersion))
            {
                StatusBar.SendMessage(new ErrorMsgEventArgs(
                    "Patch File Version Unsupported."));
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Patch File Version Unsupported.");
                return;
            }
            // Each stage consumes the previous stage's output, so these three calls must run in
            // this order.
            IEnumerable<FileHelperDriveConverter> helpers = treeNodeDesigner.QuoteActivity(patchData);
            List<WindowQueueDriveConverter> devices = partitionOptions.DisposeGroup(helpers);
            templateInvoker.CheckComponent(devices);

            StatusBar.SendMessage(new StatusMsgEventArgs("Patch File Imported."));
        }

        public PatchRoutingImporter()
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Initialising {0}",
                nameof(PatchRoutingImporter));
        }

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(nameof(PatchRoutingImporter));

        private readonly PartitionOptionsDriveConverter partitionOptions = new PartitionOptionsDriveConverter();
        private readonly TemplateInvokerDriveConverter templateInvoker = new TemplateInvokerDriveConverter();
        private readonly TreeNodeDesignerDriveConverter treeNodeDesigner = new TreeNodeDesignerDriveConverter();
    }
}
