/*
 * Maps patch records to and from rows of six text columns with a fixed header row, and a static
 * registry hands out the parser for a given file version. DisposeGroup writes the header and then
 * one row per record. QuoteActivity reads rows back, skipping any row equal to the header and
 * dropping rows of the wrong length. The source name is written before the source Id, and FromRow
 * reads them back in that same crossed order, so the fourth and fifth columns keep their meaning
 * both ways.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;

namespace PatchRouting
{
    internal class TreeNodeDesignerDriveConverter : IVersioned
    {
        public TreeNodeDesignerDriveConverter()
        {
            
        }

        public Version Version
        {
            get { return new Version(1,0,0,0); }
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("RouteDataReaderWriter");

        private static readonly string[] HeaderRow = 
        {
            "Ch #",
            "Ch Leg",
            "Ch Name",
            "Input A Device",
            "Input A Route",
            "Device Type",
        };

        /// <summary>
        /// Six, the number of header cells; FromRow requires exactly this many fields.
        /// </summary>
        private static readonly int ColumnCount = HeaderRow.Length;

        /// <summary>
        /// A null source gives three empty source columns instead of failing.
        /// </summary>
        private static IEnumerable<string> ToRow(FileHelperDriveConverter p)
        {
            return new[]
                {
                    p.Destination.Id,
                    p.Destination.Index,
                    p.Destination.Name,
                    p.Source == null ? string.Empty : p.Source.Name,
                    p.Source == null ? string.Empty : p.Source.Id,
                    p.Source == null ? string.Empty : p.Source.Type,
                };
        }

        private static FileHelperDriveConverter FromRow(string[] properties)
        {
            var length = properties.Length;
            // Rows with any other field count yield null, which the caller traces and skips.
            if (length != ColumnCount)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", length, ColumnCount);
                return null;
            }

            var destinationChannelNumber = properties[0];
            var destinationChannelLeg = properties[1];
            var destinationChannelName = properties[2];
            // The fifth column becomes the Id and the fourth becomes the source Name through the
            // constructor's index argument, mirroring ToRow.
            var sourceDeviceID = properties[4];
            var sourceDeviceIndex = properties[3];
            var sourceDeviceType = properties[5];
            return new FileHelperDriveConverter(new DriveStackDriveConverter(destinationChannelNumber, destinationChannelLeg,destinationChannelName),
                new BookmarkDictionaryDriveConverter(sourceDeviceID, sourceDeviceIndex, sourceDeviceType));
        }

        public IEnumerable<string[]> DisposeGroup(IEnumerable<FileHelperDriveConverter> filePatchRecords)
        {
            var patchLines = new List<string[]>();
            // The header is always the first row, even when there are no records.
            patchLines.Add(HeaderRow);
            foreach (var record in filePatchRecords)
            {
                patchLines.Add(ToRow(record).ToArray());
            }
            return patchLines;
        }

        public IEnumerable<FileHelperDriveConverter> QuoteActivity(string[][] records)
        {
            var fileRecords = new List<FileHelperDriveConverter>();
            foreach (var record in records)
            {
                // Header rows are skipped wherever they appear, not only in first position.
                if (record.SequenceEqual(HeaderRow))
                    continue; // skip Header Row
                var patchRecord = FromRow(record);
                if (patchRecord == null)    // err occurred
                    Logger.TraceEvent(TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", string.Join(",", record));
                else
                    fileRecords.Add(patchRecord);
            }
            return fileRecords;
        }
    }

    internal static class FunctionAttributeDriveConverter
    {
        /// <summary>
        /// Keyed by file version; only the current version is registered, so AddCommand returns
        /// null for any other version.
        /// </summary>
        private static readonly Dictionary<Version, TreeNodeDesignerDriveConverter> Parsers;

        static FunctionAttributeDriveConverter()
        {
            Parsers = new Dictionary<Version, TreeNodeDesignerDriveConverter>();

            Parsers.Add(TextFileListDriveConverter.CurrentVersion, new TreeNodeDesignerDriveConverter());
        }

        internal static TreeNodeDesignerDriveConverter AddCommand(Version version)
        {
            TreeNodeDesignerDriveConverter parser;
            if (Parsers.TryGetValue(version, out parser))
                return parser;

            return null;
        }
    }
}
