/*
 * Writes the current routing to a patch file. The file holds an "[Information]" markup, one
 * key=value row per header item, an empty row, and a "[PatchData]" markup. After that come the
 * heading row and one row per collected route. The importer reads this same layout, where the
 * empty row falls inside the Information section and is skipped for having no '='.
 */
using System.Collections.Generic;
using System.Diagnostics;
using RecallableRouting;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.StatusBarLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PRIRORA.RecallableRouting
{
    public class RecallableRoutingExporter
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource( "RecallableRoutingExporter" );
        private readonly RouteCollector routeCollector;
        private readonly RouteAssignmentConverter converter = new RouteAssignmentConverter();
        private static readonly string[] EmptyRow = { string.Empty };
        private readonly RouteDataReaderWriter routeWriter = MemoryEventArgsConditionSet.PublishAssistant( PatchFileFormat.CurrentVersion );

        public RecallableRoutingExporter()
        {
            trace.TraceEvent( TraceEventType.Verbose, 0, "Initialising" );
            routeCollector = new RouteCollector(converter);
        }

        internal void Export(string path)
        {
            trace.TraceEvent( TraceEventType.Verbose, 0, "Saving {0}", path );

            using (var file = new CsvDataWriter(path, true))
            {
                file.WriteRowData(new[] { CsvFileHeader.MakeMarkup("Information") });

                foreach (string[] rowData in CsvFileHeader.GetInformationRows())
                    file.WriteRowData(rowData);

                file.WriteRowData(EmptyRow);

                file.WriteRowData(new[] { CsvFileHeader.MakeMarkup("PatchData") });

                // Routes are read from the domain tree only when this sequence is enumerated by
                // ToRows, so the file shows the routing at that moment.
                IEnumerable<PatchRoute> routes = routeCollector.CollectRoutes();

                foreach (string[] rowData in routeWriter.ToRows(routes))
                    file.WriteRowData(rowData);
            }

            // The status message is sent only after the writer is disposed, and an exception while
            // writing leaves the method before it.
            StatusBar.SendMessage(new StatusMsgEventArgs("Patch File Exported.", MsgAssignerArgs.StatusMessageDuration.Short));
        }
    }
}
