/*
 * Drives the import side of the screen: ImportDataSetupViewModel holds the data read from the
 * chosen file, and ImportTargetViewModel decides how it is applied. SetImportFileMetadata routes
 * file metadata to the setup by its type. The import command pulls the selected path names from
 * the setup and hands them to the target. The target's free DSP path count is pushed into the
 * setup whenever it changes, so the setup can weigh its selection against it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

using AttachedCommandBehavior;

using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// ViewModel for setting up import behavior for path config import.
    /// </summary>
    public class ImportFunctionsViewModel : ViewModel
    {
        #region private fields

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("ImportFunctionsViewModel", SourceLevels.Warning);

        private ImportDataSetupViewModel _dataSetup;

        private ImportTargetViewModel _target;

        private ICommand _importCommand;

        #endregion

        #region public methods

        public ImportFunctionsViewModel(IManagesPathConfigurations targetConfig)
        {
            CreateCommands();

            AddChildren(new ViewModel[]
            {
                DataSetup = new ImportDataSetupViewModel(),
                Target    = new ImportTargetViewModel(targetConfig)
            });

            Target.FreeDspPathsChanged += OnFreeDspPathsChanged;
            // The target's constructor has already computed its count before this handler was
            // attached, and that change raised no event. One direct call therefore copies the
            // current value into the setup.
            OnFreeDspPathsChanged(this, EventArgs.Empty);
        }

        public ImportDataSetupViewModel DataSetup
        {
            get { return _dataSetup; }
            private set { _dataSetup = value; }
        }

        public ImportTargetViewModel Target
        {
            get { return _target; }
            private set { _target = value; }
        }

        public ICommand ImportCommand
        {
            get { return _importCommand; }
            private set { _importCommand = value; }
        }

        public void SetImportFileMetadata(FileMetadata fileMetadata)
        {
            // Metadata that is neither CSV nor HTML, including null, clears the setup instead.
            if (fileMetadata is CsvFileMetadata)
            {
                DataSetup.SetCsvImportData(fileMetadata as CsvFileMetadata);
                return;
            }

            if (fileMetadata is HtmlFileMetadata)
            {
                DataSetup.SetHtmlImportData(fileMetadata as HtmlFileMetadata);
                return;
            }

            DataSetup.ClearImportData();
        }

        #endregion

        #region private methods

        private void DoImportCommand(object parameter)
        {
            // Invalid setup data ends the command without logging, whereas an empty path list logs
            // an error and imports nothing.
            if (!DataSetup.DataValidForImport)
                return;

            var paths = DataSetup.GetCurrentImportPathConfigurations();
            if (paths.Any())
            {
                Target.ImportPathData(paths);
                return;
            }

            Log.TraceEvent(TraceEventType.Error, 0, "DoImportCommand: There were no paths specified for import.");
        }

        private void OnFreeDspPathsChanged(object sender, EventArgs e)
        {
            Log.TraceEvent(
                TraceEventType.Information,
                0,
                "OnFreeDspPathsChanged: called with path count {0}",
                Target.FreeDspPaths);

            DataSetup.SetFreeDspPathCount(Target.FreeDspPaths);
        }

        private void CreateCommands()
        {
            ImportCommand = new SimpleCommand
            {
                ExecuteDelegate = OnImportCommand
            };
        }

        private void OnImportCommand(object parameter)
        {
            DoImportCommand(parameter);
        }

        #endregion
    }
}
