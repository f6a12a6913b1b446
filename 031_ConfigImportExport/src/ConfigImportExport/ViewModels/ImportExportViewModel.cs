/*
 * Top-level view model for the path configuration import/export screen, tying a file browser to
 * the import and export panels. The constructor creates the browser wrapper, the import and export
 * function view models and a path-string view model as children, then listens to the left browser
 * pane. Highlighting a file passes its metadata to the import panel. A change of directory
 * contents recomputes the suggested export file name and refreshes the export validation rule,
 * while a change of the path string recomputes only the name. UIActive is a toggled flag announced
 * through both property change and UIActiveChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

using AttachedCommandBehavior;

using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.StatusBarLib;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.UtilsLib;

namespace ConfigImportExport.ViewModels
{
    public class ImportExportViewModel
        : ViewModel, ILoadsInAssignerScope
    {
        #region Private Fields

        private const string DefaultExportFileName = "Export";

        private readonly ImportExportBrowserViewModel _importExportFileBrowserVm;

        private bool _uiActive;

        private ImportFunctionsViewModel _importFunctionViewModel;

        private ExportFunctionsViewModel _exportFunctionViewModel;

        private UriStringViewModel _showHidePathViewModel;

        private ICommand _toggleActive;

        #endregion

        #region public methods

        public ImportExportViewModel(IManagesPathConfigurations configurator)
        {
            // Array elements are evaluated in order, so _importExportFileBrowserVm is assigned
            // before ExportFunctionsViewModel receives it; moving that entry later would hand over
            // null.
            AddChildren(new ViewModel[]
            {
                _importExportFileBrowserVm = new ImportExportBrowserViewModel(),
                ImportFuncs                = new ImportFunctionsViewModel(configurator),
                ExportFuncs                = new ExportFunctionsViewModel(configurator, _importExportFileBrowserVm),
                ShowfilePath               = new UriStringViewModel(""),
            });

            FileBrowser.LeftFileBrowser.BrowserHighlightNodesChanged += OnBrowserHighlightNodesChanged;
            FileBrowser.LeftFileBrowser.CurrentDirContentsChanged += OnCurrentDirContentsChanged;
            // Both handlers sit on the same event and run in subscription order, so the file name
            // is recomputed before the validation rule gets the new directory contents.
            FileBrowser.LeftFileBrowser.CurrentDirContentsChanged += UpdateExportFileValidationRule;

            ShowfilePath.UriStringChanged += OnShowfilePathChanged;

            ToggleActive = new SimpleCommand
            {
                ExecuteDelegate = OnToggleActive
            };
        }

        public DualPaneFileBrowserViewModel FileBrowser
        {
            get { return _importExportFileBrowserVm.Browser; }
        }

        public List<ValidationRule> ExportFileValidationRules
        {
            get { return _importExportFileBrowserVm.ExportFileValidationRuleList; }
        }

        public ImportFunctionsViewModel ImportFuncs
        {
            get { return _importFunctionViewModel; }
            private set { _importFunctionViewModel = value; }
        }

        public ExportFunctionsViewModel ExportFuncs
        {
            get { return _exportFunctionViewModel; }
            private set { _exportFunctionViewModel = value; }
        }

        public UriStringViewModel ShowfilePath
        {
            get { return _showHidePathViewModel; }
            private set { _showHidePathViewModel = value; }
        }

        public bool UIActive
        {
            get { return _uiActive; }
            set
            {
                // Only a real change raises PropertyChanged and UIActiveChanged, so assigning the
                // current value again is silent.
                if (value != _uiActive)
                {
                    _uiActive = value;
                    OnPropertyChanged("UIActive");

                    if (UIActiveChanged != null)
                        UIActiveChanged(this, EventArgs.Empty);
                }
            }
        }

        public ICommand ToggleActive
        {
            get { return _toggleActive; }
            private set { _toggleActive = value; }
        }

        public event EventHandler UIActiveChanged;

        public void SetUIActive(bool state)
        {
            UIActive = state;
        }

        #region ILoadsInAssignerScope Members

        public void LoadInScope(AssignerScope scope)
        {
            // Keys are the view models and values the control names the scope builds them under.
            scope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    {_importExportFileBrowserVm, "ImportExportFileBrowserControl"},
                    {ShowfilePath, "ImportExportShowfilePath"}
                });
        }

        #endregion

        #endregion

        #region private methods

        private void OnBrowserHighlightNodesChanged(
            BrowserPaneType paneType,
            IEnumerable<FileSystemNodeViewModel> nodes)
        {
            UpdateUI(
                () =>
                {
                    // Only the first highlighted node counts. With no node, or a node without
                    // metadata, the import panel gets null and clears its data.
                    var selectedNode = nodes.FirstOrDefault();
                    if (selectedNode != null && selectedNode.Metadata != null)
                        ImportFuncs.SetImportFileMetadata(selectedNode.Metadata.OriginalMetadata);
                    else
                        ImportFuncs.SetImportFileMetadata(null);
                },
                false);
        }

        private void OnCurrentDirContentsChanged(object sender, EventArgs e)
        {
            UpdateExportFileName();
        }

        private void OnShowfilePathChanged(object sender, EventArgs e)
        {
            UpdateExportFileName();
        }

        /// <summary>
        /// Example: ShowfilePath holding C:\cfg\rack.xml gives the base name "rack Export", and an
        /// empty or blank path keeps "Export". The base name, the left pane's unfiltered directory
        /// contents and the .csv extension then go to DisplayConversion.GetUniqueFileName, whose
        /// result becomes the export panel's file name.
        /// </summary>
        private void UpdateExportFileName()
        {
            var exportFileName = DefaultExportFileName;

            try
            {
                if (!string.IsNullOrWhiteSpace(ShowfilePath.UriString))
                    exportFileName = Path.GetFileNameWithoutExtension(ShowfilePath.UriString) + " " + "Export";
            }
            catch (Exception)
            {
                // Path.GetFileNameWithoutExtension can throw on a malformed path string; falling
                // back keeps a usable default name instead of letting the event handler fail.
                exportFileName = DefaultExportFileName;
            }

            ExportFuncs.ExportFileName = DisplayConversion.GetUniqueFileName(
                FileBrowser.LeftFileBrowser.CurrentUnfilteredDirContents,
                exportFileName,
                ".csv",
                false);
        }

        private void UpdateExportFileValidationRule(object sender, EventArgs e)
        {
            // Gives the save-file rule the same directory listing and directory node the left pane
            // now shows, so checking of the typed export name follows navigation.
            _importExportFileBrowserVm.ExportFileValidationRule.ParentDirContents =
                FileBrowser.LeftFileBrowser.CurrentUnfilteredDirContents;
            _importExportFileBrowserVm.ExportFileValidationRule.ParentDirectory =
                FileBrowser.LeftFileBrowser.CurrentDirectoryNode;
        }

        private void OnToggleActive(object parameter)
        {
            SetUIActive(!UIActive);
        }

        #endregion
    }
}
