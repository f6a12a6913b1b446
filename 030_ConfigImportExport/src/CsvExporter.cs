/*
 * Writes a list of path export records to a CSV file as a header row followed by one six-cell row
 * per record. Export refuses an empty list and, unless overwrite is set, an existing file. It
 * prints errors to the console and returns false instead of throwing. FormatRow fills cells only
 * for per-channel paths; any other kind yields a row of six null cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace ConfigImportExport
{
    public class CsvExporter
    {
        readonly List<PathExportData> exportData;
        readonly string filePath;

        readonly string[] headers = { "Channel", "Name", "Input A I/O", "Input A Input", "Input B I/O", "Input B Input" };

        public CsvExporter(string filePath, List<PathExportData> exportData)
        {
            this.exportData = exportData;
            this.filePath = filePath;
        }

        public bool Export(bool overwrite)
        {
            // An empty list returns false before the file is checked or opened, so no header-only
            // file is ever created.
            if (!this.exportData.Any())
            {
                Console.WriteLine("No data to write to CSV!");
                return false;
            }

            if(File.Exists(filePath) && overwrite == false)
            {
                Console.WriteLine("Cannot overwrite an existing CSV file!");
                return false;
            }

            try
            {
                // The using block disposes the writer before true is returned; an exception while
                // creating or writing is caught below and turned into false.
                using (var csvData = new CsvDataWriter(filePath, overwrite))
                {
                    csvData.WriteRowData(headers);
                    WriteRows(csvData);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception {0}", e);
                return false;
            }
        }

        private void WriteRows(CsvDataWriter writer)
        {
            foreach(var path in this.exportData)
            {
                var out_text = FormatRow(path);
                writer.WriteRowData(out_text);
            }
        }

        private IEnumerable<string> FormatRow(PathExportData path)
        {
            if (path.Regularity == AssignerRegularity.PerChan)
            {
                return FormatSoundFieldRow(path);
            }
            else
            {
                Console.WriteLine("Error, cannot format this type of path {0}", path.Regularity);
            }

            // Six null cells, matching the six headers, keep the column count of the failed row
            // aligned.
            return new string[6];
        }

        private IEnumerable<string> FormatSoundFieldRow(PathExportData path)
        {
            var csv_data = new string[headers.Length];

            csv_data[0] = path.DisplayRegular.ToString();
            csv_data[1] = path.PathName;

            InputRouteInfo[] dci = path.GetAllRouteInfos().ToArray();

            // Only exactly two route infos fill the input columns. With three, a warning is
            // printed and the row holds just channel and name, leaving cells 2 to 5 null.
            if(dci.Length == 2)
            {
                csv_data[2] = dci[0].DeviceName;
                csv_data[3] = dci[0].PatchInfo;
                csv_data[4] = dci[1].DeviceName;
                csv_data[5] = dci[1].PatchInfo;
            }
            else
            {
                Console.WriteLine("Warning unknown RouteInfo count for path {0}", path);
            }

            return csv_data;
        }
    }
}
