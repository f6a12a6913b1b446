/*
 * Backs the export window. It tracks whether any formatted paths exist. When the export command
 * runs, it turns each configured path that has format data into dual-input export entries and asks
 * the child query manager for their routing info. Only on success does it hand them to the browser
 * view model, saved under the entered file name plus the mode's suffix. The export collection is
 * fetched once for the DualInput regularity, and its count-changed event keeps ExportIsAvailable
 * current. Choosing a file mode also pushes the matching suffix into the browser's save-file
 * validation rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// Functions for "Export configurations" window
    /// </summary>
    public class ExportFunctionsViewModel : ViewModel
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ExportFunctionsViewModel", SourceLevels.Information);

        private readonly IManagesPathConfigurations _configurator;
        /// <summary>
        /// Obtained once in the constructor for the regularity set there; every availability check
        /// and path list comes from it.
        /// </summary>
        private readonly IExportsPathConfigurations _exportCollection;

        private readonly ImportExportBrowserViewModel _browserViewModel;

        private string _exportFileName;
        private bool _exportIsAvailable;
        private readonly QueryManagerViewModel _queryManager;
        private ExportFileMode _mode;
        private AssignerRegularity _regularity;
        private ICommand _exportCommand;

        public ExportFunctionsViewModel(IManagesPathConfigurations configurator, ImportExportBrowserViewModel bvm)
        {
            // Must be set before the export collection is requested below, because that lookup is
            // keyed by it.
            Regularity = AssignerRegularity.DualInput;
            _browserViewModel = bvm;
            _configurator = configurator;

            AddChildren(_queryManager = new QueryManagerViewModel());

            _exportCollection = _configurator.GetExportConfiguratorForRegularity(Regularity);

            _exportCollection.FormattedPathCountChanged += UpdateExportIsAvailable;
            // Called once directly so ExportIsAvailable reflects the current count before any
            // change event fires.
            UpdateExportIsAvailable(this, EventArgs.Empty);

            CreateExportCommand();
            // Runs after _browserViewModel is assigned, because it writes the suffix into the
            // browser's validation rule; the window starts in CSV mode.
            SetExportFileMode(ExportFileMode.Csv);
        }

        private QueryManagerViewModel QueryManager { get { return _queryManager; } }

        public ExportFileMode Mode { get { return _mode; } private set { _mode = value; } }
        public AssignerRegularity Regularity { get { return _regularity; } private set { _regularity = value; } }

        public void SetExportFileMode(ExportFileMode mode)
        {
            // Mode is set first because ExportFileSuffix is derived from it.
            Mode = mode;
            _browserViewModel.ExportFileValidationRule.SaveFileSuffix = ExportFileSuffix;
        }

        public string ExportFileName
        {
            get { return _exportFileName; }
            set
            {
                if (value != _exportFileName)
                {
                    _exportFileName = value;
                    OnPropertyChanged("ExportFileName");
                }
            }
        }

        /// <summary>
        /// Indicates whether to allow the user to export the configured paths
        /// </summary>
        public bool ExportIsAvailable
        {
            get { return _exportIsAvailable; }
            set
            {
                if (value != _exportIsAvailable)
                {
                    _exportIsAvailable = value;
                    OnPropertyChanged("ExportIsAvailable");
                }
            }
        }

        public string ExportFileSuffix
        {
            // Csv gives ".csv"; every other mode gives ".html".
            get { return Mode == ExportFileMode.Csv ? ".csv" : ".html"; }
        }

        public ICommand ExportCommand
        {
            get { return _exportCommand; }
            private set { _exportCommand = value; }
        }

        private void ShowBrowserForExport(object param)
        {
            // Does nothing while no formatted paths exist, even if the command is invoked.
            if (ExportIsAvailable)
            {
                UpdateUI(AskQueryManagerForWhichPathsAreExportable, false);
            }
        }

        private List<PathExportData> DetermineExportablePaths()
        {
            var path = new List<PathExportData>();
            // An exception stops the loop; entries gathered before it are still returned, and the
            // error is only traced.
            try
            {
                foreach (var configuredPathData in _exportCollection.GetConfiguredPathDataList())
                {
                    path.AddRange(GetPathExportDataEntriesFor(configuredPathData));
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Exception when getting paths for export {0}", e);
            }
            return path;
        }

        private List<PathExportData> GetPathExportDataEntriesFor(ConfiguredPathData path)
        {
            var list = new List<PathExportData>();
            // Paths without format data add nothing, so the result holds zero or one entry.
            if (path.FormatIdData != null)
            {
                if (Regularity == AssignerRegularity.DualInput)
                {
                    var componentSuffixStrings = FormatIdSuffixConverterEx.GetSuffixStrings(path.FormatIdData).ToArray();
                    list.Add(new DualInputPathExportData(Regularity, path.DisplayIndex, path.Name, componentSuffixStrings));
                }
                else
                {
                    // Thrown for any regularity other than DualInput; DetermineExportablePaths
                    // catches it and stops collecting.
                    throw new InvalidOperationException("Cannot create PathExportData for this regularity yet.");
                }
            }
            return list;
        }

        private void CreateExportCommand()
        {
            ExportCommand = new AttachedCommandBehavior.SimpleCommand {ExecuteDelegate = ExportFunctionsViewModel_ExportCommand};
        }

        private void UpdateExportIsAvailable(object sender, EventArgs e)
        {
            // Available only when the collection reports more than zero formatted paths.
            ExportIsAvailable = _exportCollection.GetFormattedPathCount() > 0;
        }

        private void AskQueryManagerForWhichPathsAreExportable()
        {
            var pathExportData = DetermineExportablePaths();

            if (pathExportData.Any())
            {
                // Saving happens only when routing info was obtained; otherwise the failure is
                // traced with the path count.
                if (QueryManager.GetRoutingInfoForExportData(pathExportData))
                {
                    // For example "routes" in CSV mode gives "routes.csv"; a null name yields just
                    // the suffix.
                    var fileName = ExportFileName + ExportFileSuffix;
                    _browserViewModel.SaveExportDataToCsv(pathExportData, fileName);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Error occurred when obtaining routing info for {0} paths", pathExportData.Count);
                }
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "There were no paths found for export");
            }
        }

        private void ExportFunctionsViewModel_ExportCommand(object paramsObject)
        {
            ShowBrowserForExport(paramsObject);
        }
    }
}
