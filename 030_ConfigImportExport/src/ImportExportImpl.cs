/*
 * Declares the deployment and project interfaces, the path data types, a table of channel
 * component names, and ImportExportImpl. ImportExportImpl is a file browser command handler
 * limited to CSV files, with both panes rooted at one top directory on the user data drive. It
 * handles config export messages from the display itself and passes all other input to the base
 * handler. An export goes through CsvExporter without overwriting. On success the new file's path
 * is stored as highlighted, and the browser is refreshed afterwards in every case, including
 * failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace ConfigImportExport
{
    public interface ProcessContext
    {
        PluginStream DeployStub(AssignerRegularity channelType);
        PluginService AttachTreeNode(AssignerRegularity pathType);
        void SelectPage(AssignerRegularity pathType, EventHandler callback);
    }

    public struct RegistryCollection
    {
        public int UsedPaths;
        public int FreePaths;
    }

    public interface PluginStream
    {
        AssignerRegularity Regularity { get; }

        void PublishDeployment(List<PathData> pathData, bool clearExisting);

        int GetFreeDspPathCount();
        int GetUsedDspPathCount();
        RegistryCollection GetDspCounts();

    }

    public interface PluginService
    {
        event EventHandler FormattedPathCountChanged;
        int ExitNetwork();
        List<ConfiguredPathData> FormatProject();
    }


    public class PathData
    {
        public String Name { get; set; }

        public FormatId FormatIdData { get; set; }

        public override string ToString()
        {
            // The result is enclosed in double quotes, e.g. Name "Main" gives "\"Main - \"
            // followed by the format text and a closing quote.
            return string.Format("\"{0} - {1}\"", Name, FormatIdData.ToString());
        }
    }

    public class ConfiguredPathData : PathData
    {
        public int DisplayIndex { get; set; }
    }

    public static class FormatIdExtensions
    {
        /// <summary>
        /// Fallback for component counts not in the table: one empty name rather than an empty
        /// sequence.
        /// </summary>
        static readonly string[] emptyComponentNames = { "" };

        static readonly Dictionary<int, string[]> componentNames = new Dictionary<int, string[]>
        {
            { 2, new string[] { "L", "R" } },
            { 3, new string[] { "L", "C", "R" } },
            { 4, new string[] { "L", "R", "Ls", "Rs" } },
            { 6, new string[] { "L", "C", "R", "Ls", "Rs", "Sub" } }
        };

        public static IEnumerable<string> ComponentNames(this FormatId formatId)
        {
            // Looks up by component count: 4 gives L, R, Ls, Rs, while 5 gives the single empty
            // name.
            return componentNames.ContainsKey(formatId.NumComponents) ?
                componentNames[formatId.NumComponents] : FormatIdExtensions.emptyComponentNames;
        }

    }

    /// <summary>
    /// Class encapsulating the File Navigator UI/Dialog for loading and saving configuration data.
    /// </summary>
    public class ImportExportImpl : FileBrowserCommandHandler
    {
        private const string CsvExt = ".csv";

        public ImportExportImpl(IFileBrowserDisplayHandler parent, DisplayNameCreator nameMaker, bool flag)
            : base(parent, nameMaker, flag)
        {
            // User and system views share one top-level directory, so both panes browse the same
            // tree.
            UserTopLevelDir = PaneTokenStubLoader.DisposeDatabase;
            SystemTopLevelDir = UserTopLevelDir;

            var filterList = new List<string>();
            filterList.Add(CsvExt);
            // The only filter term is the CSV extension, returned to the base class through
            // GetExtensionFilterList.
            FileNameFilterTerms = filterList;

            MdReader = new ConfigManager();

            // The display state starts with the browser's current enabled flag.
            m_guiData = new FileNavigatorAssignerArgs() { BrowserIsEnabled = m_browserUiEnabled };

            ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
        }

        private List<string> FileNameFilterTerms { get; set; }

        protected override List<string> GetExtensionFilterList()
        {
            return FileNameFilterTerms;
        }

        #region DisplayInvoker implementation
        public void DisconnectDialog()
        {
            PaneTokenStubLoader.ToggleConfig(PaneTokenStubLoader.DisposeDatabase, null, null, null);
        }

        public override void InputFromDisplay(ValueEventArgs args)
        {
            // Only config export arguments are handled here; any other input keeps the base
            // browser behaviour.
            if (args is ConfigExportValueEventArgs)
            {
                DoExport(args as ConfigExportValueEventArgs);
            }
            else
            {
                base.InputFromDisplay(args);
            }
        }
        #endregion

        private void DoExport(ConfigExportValueEventArgs exportArgs)
        {
            try
            {
                // handle file operation
                if (exportArgs.FormatType == ConfigExportValueEventArgs.ExportFormatType.Csv)
                {
                    DoCsvFileExport(exportArgs.FilePath, exportArgs.ExportData);
                }
                // HTML export throws, and the catch below only traces it, so the caller sees no
                // exception and no file is written.
                if (exportArgs.FormatType == ConfigExportValueEventArgs.ExportFormatType.Html)
                {
                    throw new NotImplementedException("HTML export is not available at present");
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DoExport Exception when trying to export {0}", e);
            }
            finally
            {
                // The browser is refreshed even after a failed or unsupported export, so the
                // display always reflects the disk.
                UpdateBrowser();
            }
        }

        private void DoCsvFileExport(string filePath, List<PathExportData> exportData)
        {
            CsvExporter exporter = new CsvExporter(filePath, exportData);

            // False means no overwrite: if the target already exists, Export returns false and the
            // failure is traced.
            bool fileCreated = exporter.Export(false);

            if (!fileCreated)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DoCsvFileExport failed to export!");
            }
            else
            {
                // The path is stored before the finally block's UpdateBrowser call in DoExport
                // runs.
                m_highlightedPath = filePath;
            }
        }
    }
}
