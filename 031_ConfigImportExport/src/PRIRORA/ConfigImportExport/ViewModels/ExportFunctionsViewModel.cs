/*
 * Backs an export screen that turns the configured paths into export data and saves it to a file.
 * The constructor fixes the regularity to PerChan and uses it to get an export configurator. It
 * tracks that configurator's formatted path count to enable export, and sets CSV mode, which
 * pushes the file suffix into the browser's validation rule. Running ExportCommand passes through
 * ExecuteExport and Export to DoExport. DoExport builds the path data, has the child QueryManager
 * fill in routing info, and saves the result through the browser under ExportFileName plus the
 * suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using ConfigImportExport;
using System.Diagnostics;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class ExportFunctionsViewModel : ViewModel
    {
        private readonly IManagesPathConfigurations pathConfigurator;
        private readonly IExportsPathConfigurations exportConfigurator;
        private readonly ImportExportBrowserViewModel browser;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ExportFunctionsViewModel", SourceLevels.Information);


        private string exportFileName;
        private bool exportIsAvailable;
        private readonly QueryManagerViewModel queryManager;
        private ExportFileMode mode;
        private AssignerRegularity regularity;
        private ICommand exportCommand;

        public ExportFunctionsViewModel(IManagesPathConfigurations configurator, ImportExportBrowserViewModel bvm)
        {
            // Must be assigned before the configurator lookup below, which is keyed by this
            // regularity.
            Regularity = AssignerRegularity.PerChan;
            // Must be assigned before SetExportFileMode, which writes to the browser's validation
            // rule.
            browser = bvm;
            pathConfigurator = configurator;
            // Registers the query manager as a child view model while also storing it in the
            // field.
            AddChildren(
                new ViewModel[]
                {
                    queryManager
                        = new QueryManagerViewModel()
                });



            exportConfigurator = pathConfigurator.GetExportConfiguratorForRegularity(Regularity);

            exportConfigurator.FormattedPathCountChanged += OnFormattedPathCountChanged;
            // Called once directly so ExportIsAvailable is correct before the event first fires.
            OnFormattedPathCountChanged(this, EventArgs.Empty);

            CreateCommands();


            SetExportFileMode(ExportFileMode.Csv);
        }

        /// <summary> QueryManager.</summary>
        private QueryManagerViewModel QueryManager => queryManager;


        public ExportFileMode Mode
        {
            get { return mode; }
            private set { mode = value; }
        }

        public AssignerRegularity Regularity
        {
            get { return regularity; }
            private set { regularity = value; }
        }

        public void SetExportFileMode(ExportFileMode mode)
        {
            Mode = mode;
            // Keeps the save dialog's expected suffix in step with the mode; for example, Csv sets
            // ".csv".
            browser.ExportFileValidationRule.SaveFileSuffix = ExportFileSuffix;
        }

        public string ExportFileName
        {
            get { return exportFileName; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (value != exportFileName)
                {
                    exportFileName = value;
                    OnPropertyChanged("ExportFileName");
                }
            }
        }

        public bool ExportIsAvailable
        {
            get { return exportIsAvailable; }
            set
            {
                if (value != exportIsAvailable)
                {
                    exportIsAvailable = value;
                    OnPropertyChanged("ExportIsAvailable");
                }
            }
        }

        /// <summary>
        /// Every mode other than Csv maps to ".html".
        /// </summary>
        public string ExportFileSuffix => Mode == ExportFileMode.Csv ? ".csv" : ".html";

        public ICommand ExportCommand
        {
            get { return exportCommand; }
            private set { exportCommand = value; }
        }


        private void Export(object parameter)
        {
            // When no formatted paths exist, the command silently does nothing.
            if (ExportIsAvailable)
                UpdateUI(DoExport, false);
        }

        private List<PathExportData> GetPathExportDataList()
        {
            var result = new List<PathExportData>();
            try
            {
                // Each configured path adds zero or one entry; see MakePathExportData.
                foreach (ConfiguredPathData pathData in exportConfigurator.GetConfiguredPathDataList())
                {
                    result.AddRange(MakePathExportData(pathData));
                }
            }
            catch (Exception exception)
            {
                // Any exception, including the one MakePathExportData throws for a non-PerChan
                // regularity, is logged and the entries collected so far are returned.
                trace
                    .TraceEvent(TraceEventType.Error,0, "Exception when getting paths for export {0}", exception);
            }
            return result;
        }

        /// <summary>
        /// Makes a PathExportData from the ConfiguredPathData object passed in
        /// </summary>
        /// <param name="pathData"></param>
        /// <returns></returns>        
        private List<PathExportData> MakePathExportData(ConfiguredPathData pathData)
        {
            // Paths whose FormatIdData is null are skipped and give an empty list.
            var result = new List<PathExportData>();
            // validity check.
            if (pathData.FormatIdData != null)
            {
                if (Regularity == AssignerRegularity.PerChan)
                {
                    // The component names of the format become the suffix strings of the
                    // dual-input export entry.
                    var suffixStrings = pathData.FormatIdData
                                                .ComponentNames()
                                                .ToArray();
                    result.Add(new DualInputPathExportData(Regularity, pathData.DisplayIndex, pathData.Name, suffixStrings));
                }
                else
                {
                    throw new InvalidOperationException("Cannot create PathExportData for this regularity yet.");
                }
                
            }
            return result;
        }

        private void CreateCommands()
        {
            ExportCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = ExecuteExport
            };
        }

        private void OnFormattedPathCountChanged(object sender, EventArgs e)
        {
            // Export is available only while at least one formatted path exists; a count of zero
            // disables it.
            ExportIsAvailable = exportConfigurator.GetFormattedPathCount() > 0;
        }

        private void DoExport()
        {
            List<PathExportData> pathExportDatas
                = GetPathExportDataList();
            if (pathExportDatas.Any())
            {
                // Routing info is added to the same list objects, which are then saved; on failure
                // nothing is written.
                if (QueryManager.GetRoutingInfoForExportData(pathExportDatas))
                {
                    // For example, ExportFileName "paths" in Csv mode gives "paths.csv".
                    var fileName = ExportFileName + ExportFileSuffix;
                    // Export to CSV file.
                    browser.SaveExportDataToCsv(pathExportDatas, fileName);
                }
                else
                {
                    trace
                        .TraceEvent(TraceEventType.Error,0,
                                    "Error occurred when obtaining routing info for {0} paths",pathExportDatas.Count);
                }
            }
            else
            {
                trace
                    .TraceEvent(TraceEventType.Error,0,
                        "There were no paths found for export");
            }
        }

        private void ExecuteExport(object parameter)
        {
            Export(parameter);
        }
    }
}
