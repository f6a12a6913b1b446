/*
 * Loads a patch file and applies its routes. Import reads the whole CSV, finds the Information
 * section, reads the DataVersion value, then finds and copies the PatchData section. Only after
 * the version equals the current format does it parse the rows into routes, convert each to an
 * assignment set and execute them. Each failed step posts a short error on the status bar, traces
 * it and returns. No routing change is made for a file that fails any of these checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using RecallableRouting;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PRIRORA.RecallableRouting
{
    public class RecallableRoutingImporter
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource( "RecallableRoutingImporter" );

        private readonly RouteAssignmentConverter converter = new RouteAssignmentConverter();

        private readonly RoutingExecutor executor = new RoutingExecutor();

        private readonly RouteDataReaderWriter routeReader = new RouteDataReaderWriter();

        public RecallableRoutingImporter()
        {
            trace.TraceEvent( TraceEventType.Verbose, 0, "Initialising {0}", "RecallableRoutingImporter" );
        }

        internal void Import( string path )
        {
            trace.TraceEvent( TraceEventType.Verbose, 0, "Loading {0}", path );

            // Cells are split on commas, so each information row is read back from its first cell
            // only.
            var fileReader = new CsvDataReader( path, "," );

            CsvDataArray wholeArray = fileReader.ReadDataFromFile();

            ushort infoRowStart;
            ushort infoRowEnd;

            if ( !wholeArray.TryFindSection( "Information", out infoRowStart, out infoRowEnd ) )
            {
                StatusBar.SendMessage( new ErrorMsgEventArgs( "Unable to retrieve Patch File Information block.", MsgAssignerArgs.StatusMessageDuration.Short ) );
                trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Unable to retrieve Patch File Information block." );
                return;
            }
            // GetKeyValuePairs builds a dictionary, so a repeated key throws out of Import.
            var infoRows = wholeArray.GetKeyValuePairs( infoRowStart, infoRowEnd );

            // With no DataVersion row, FirstOrDefault yields a default pair whose Value is null,
            // which TryParseVersion rejects.
            string versionString = infoRows.FirstOrDefault(entry => entry.Key.Equals(CsvFileHeader.DataVersionKey)).Value;

            System.Version version;

            if ( !CsvFileHeader.TryParseVersion(versionString, out version) )
            {
                StatusBar.SendMessage( new ErrorMsgEventArgs( "Unable to retrieve Patch File Version.", MsgAssignerArgs.StatusMessageDuration.Short ) );
                trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Unable to retrieve Patch File Version." );
                return;
            }

            ushort patchRowStart;
            ushort patchRowEnd;

            if ( !wholeArray.TryFindSection( "PatchData", out patchRowStart, out patchRowEnd ) )
            {
                StatusBar.SendMessage( new ErrorMsgEventArgs( "Unable to retrieve Patch Data File Version.", MsgAssignerArgs.StatusMessageDuration.Short ) );
                trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Unable to retrieve Patch Data File Version." );
                return;
            }

            string[][] patchDataRows;
            
            // Fails when the PatchData markup is the last row, since firstRow then lies past the
            // data.
            if ( !wholeArray.TryExtractRows( patchRowStart, patchRowEnd, out patchDataRows ) )
            {
                StatusBar.SendMessage( new ErrorMsgEventArgs( "Unable to retrieve CSV Patch Data.", MsgAssignerArgs.StatusMessageDuration.Short ) );
                trace.TraceEvent( TraceEventType.Error, 0, "Unable to retrieve CSV Patch Data." );
                return;
            }

            if ( !version.Equals( PatchFileFormat.CurrentVersion ) )
            {
                StatusBar.SendMessage( new ErrorMsgEventArgs( "Patch File Version Unsupported.", MsgAssignerArgs.StatusMessageDuration.Short ) );
                trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Patch File Version Unsupported." );
                return;
            }

            // The heading row and rows of the wrong width are dropped here, so there may be fewer
            // routes than data rows.
            IEnumerable<PatchRoute> rows = routeReader.FromRows( patchDataRows );

            List<AssignmentSet> attributes = converter.Convert(rows);

            executor.Execute( attributes );

            StatusBar.SendMessage( new StatusMsgEventArgs( "Patch File Imported.", MsgAssignerArgs.StatusMessageDuration.Short ) );
        }
    }
}
