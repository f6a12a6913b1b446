/*
 * Assembles the import/export screen from a file browser, import and export function view models
 * and a showfile path view model, and registers them as children. Highlighting a node in the left
 * browser passes that file's metadata to the import functions. A change of directory contents or
 * of the showfile path recomputes the default export file name, and directory changes also update
 * the export validation rule with the new directory. UIActive can be set directly or flipped by
 * the ToggleActive command, and each real change raises both PropertyChanged and UIActiveChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AttachedCommandBehavior;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using BrowserPaneType = PRIRORA.UIFramework.FileBrowser.BrowserPaneType;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.Utils;
using FileNameValidationRuleList = System.Collections.Generic.List < System.Windows.Controls.ValidationRule >;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class ImportExportViewModel : ViewModel, ILoadsInAssignerScope
    {
		#region class members
		
		readonly ImportExportBrowserViewModel m_browserViewModel;
		bool m_uiActive;
		const string c_defaultDspPathsExportName = "Export";
		ImportFunctionsViewModel m_importFunctionsViewModel;
		ExportFunctionsViewModel m_exportFunctionsViewModel;
		UriStringViewModel m_showfilePath;
		ICommand m_toggleActiveCommand;
		#endregion

		#region CTOR
		/// <summary>
        /// Main CTOR, which initializes all sub VMs and registers for desired 
        /// events.
        /// </summary>
        /// <param name="configurator">manager of Configurations</param>
        public ImportExportViewModel(IManagesPathConfigurations configurator)
        {
            #region Initialize VMs to handle the relevant pieces of UI
            
			// Array initializer elements are evaluated left to right, so m_browserViewModel is
			// assigned before ExportFunctionsViewModel receives it; moving that entry later would
			// pass null.
			this.AddChildren(new ViewModel[]
			{
				m_browserViewModel  =   new ImportExportBrowserViewModel(),
				ImportFuncs         =   new ImportFunctionsViewModel(configurator),
				ExportFuncs         =   new ExportFunctionsViewModel(configurator, m_browserViewModel),
				ShowfilePath        =   new UriStringViewModel(""),				
			});
            #endregion

            #region Connect all of the event handlers required to detect different parts of the UI changing

            //these changes occur when someone clicks the browser in the import
            //export, or in the assigner
            this.FileBrowser.LeftFileBrowser.BrowserHighlightNodesChanged
                +=  this.HandleNodesChanged;
            // Two handlers hang off the same directory change and run in subscription order: this
            // one recomputes the export name, and the next refreshes the validation rule.
            this.FileBrowser.LeftFileBrowser.CurrentDirContentsChanged
                +=  this.HandleContentsChanged;
            this.FileBrowser.LeftFileBrowser.CurrentDirContentsChanged
                +=  this.HandleLeftBrowserCurrentDirContentsChanged;
            // Changing the showfile path also recomputes the name, so the default export name
            // follows the currently chosen showfile.
            this.ShowfilePath.UriStringChanged
                +=  this.HandleContentsChanged;
            
            // The command ignores its parameter and only inverts the current UIActive state.
            this.ToggleActive   =   new SimpleCommand
            {
                ExecuteDelegate =   this.HandleToggleActiveChanged
            };
            #endregion
        }
#endregion
        
        #region public members
		//some internal sub VMs are exposed as properties 
		//for use by other Views

        #region public BrowserViewModel FileBrowser
        /// <summary>
        /// Gets the embedded DualPaneFileBrowserViewModel
        /// </summary>
        public DualPaneFileBrowserViewModel FileBrowser
        {
            get
            {
                // The constructor subscribes to events on this object's LeftFileBrowser, so
                // Browser must already exist when ImportExportBrowserViewModel is constructed.
                return this.m_browserViewModel.Browser;
            }
        }
        #endregion

        #region public FileNameValidationRuleList ExportFileValidationRules
        /// <summary>
        /// public properties to make internal constraints and validation rules
        /// available as part of a larger UI context
        /// </summary>
        public FileNameValidationRuleList ExportFileValidationRules
        {
            get { return this.m_browserViewModel.ExportFileValidationRuleList; }
        }
        #endregion

        #region public properties

        #region  public ImportFunctionsViewModel ImportFuncs
        /// <summary>
        /// Sub VM to support import functions
        /// </summary>
        public ImportFunctionsViewModel ImportFuncs
        {
            get { return this.m_importFunctionsViewModel; }
            private set
            {
                this.m_importFunctionsViewModel = value;
            }
        }
        #endregion

        #region  public ExportFunctionsViewModel ExportFuncs
        /// <summary>
        /// Sub VM to support export functions
        /// </summary>
        public ExportFunctionsViewModel ExportFuncs
        {
            get { return this.m_exportFunctionsViewModel; }
            private set
            {
                this.m_exportFunctionsViewModel = value;
            }
        }
        #endregion

        #region public UriStringViewModel ShowfilePath
        /// <summary>
        /// Internal VM that streamlines URI functions
        /// </summary>
        public UriStringViewModel ShowfilePath
        {
            get { return this.m_showfilePath; }
            private set
            {
                this.m_showfilePath = value;
            }
        }
        #endregion

        #region  public bool UIActive
        public bool UIActive
        {
            get 
            { 
                return this.m_uiActive; 
            }

            set
            {
                // Assigning the current value raises nothing, which keeps the toggle from firing
                // redundant notifications.
                if (value != this.m_uiActive)
                {
                    this.m_uiActive = value;
                    OnPropertyChanged("UIActive");
                    // With no subscribers the event field is null, hence the check;
                    // PropertyChanged is raised before UIActiveChanged.
                    if (this.UIActiveChanged != null)
                    {
                        this.UIActiveChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        #endregion

        #region public ICommand ToggleActive
        public ICommand ToggleActive
        {
            get { return this.m_toggleActiveCommand; }
            private set
            {
                this.m_toggleActiveCommand = value;
            }
        }
        #endregion

        #endregion

        #region event UIActiveChanged
        public event EventHandler UIActiveChanged;
        #endregion

        #region public SetUIActive
        /// <summary>
        /// Handles setting the Active property
        /// </summary>
        /// <param name="state">bool value to set Active to</param>
        public void SetUIActive(bool state)
        {
            // Going through the property keeps the change notifications that a direct field write
            // would skip.
            this.UIActive = state;
        }
        #endregion

        #region public void LoadInScope
        public void LoadInScope(AssignerScope scope)
        {
            // Each control name maps to the sub view model that builds it; a duplicate key in this
            // initializer would throw ArgumentException.
            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { this.m_browserViewModel, "ImportExportFileBrowserControl" },
                { this.ShowfilePath, "ImportExportShowfilePath" },                
            });
        }
        #endregion

        #endregion
        
        #region private members

        #region private HandleNodesChanged
        private void HandleNodesChanged(BrowserPaneType tab,
				IEnumerable<FileSystemNodeViewModel> newnodes)
		{
			this.UpdateUI(
				delegate
				{
					// Only the first highlighted node is used, even when several are highlighted.
					var node = newnodes.FirstOrDefault();
					if (node != null && node.Metadata != null)
					{
                        // If the highlight list is empty or the node has no metadata, the import
                        // functions receive null instead, which clears any earlier file.
                        this.ImportFuncs.SetImportFileMetadata(
                            node.Metadata.OriginalMetadata);
					}
					else this.ImportFuncs.SetImportFileMetadata(null);
                }, false);
		}
        #endregion

        #region private HandleContentsChanged
        private void HandleContentsChanged(object sender, EventArgs e)
        {
            SetLeftDefaultDspFileName();
        }
        #endregion

        #region private HandleLeftBrowserCurrentDirContentsChanged

        private void HandleLeftBrowserCurrentDirContentsChanged(object sender, EventArgs e)
        {
            // The direct cast throws InvalidCastException if the browser's rule is not a
            // PathNameValidationRule.
            var fspv = (PathNameValidationRule)this.m_browserViewModel.ExportFileValidationRule;
            // The rule receives the unfiltered directory listing, so export name validation also
            // sees files hidden by the browser filter.
            fspv.ParentDirContents = 
                this.FileBrowser.LeftFileBrowser.CurrentUnfilteredDirContents;
            fspv.ParentDirectory = 
                this.FileBrowser.LeftFileBrowser.CurrentDirectoryNode;
        }
        #endregion

        #region private void HandleToggleActiveChanged(object parameter)
        private void HandleToggleActiveChanged(object parameter)
        {
            this.SetUIActive(!this.UIActive);
        }
        #endregion

        #region private SetLeftDefaultDspFileName
        /// <summary>
        /// Sets the default Export File name for the left side
        /// </summary>
        private void SetLeftDefaultDspFileName()
        {
            string defaultFileName;
            try
            {
                // An empty or whitespace path gives "Export"; a path ending in "Main.show" gives
                // "Main Export".
                defaultFileName = string.IsNullOrWhiteSpace(this.ShowfilePath.UriString)
                    ? c_defaultDspPathsExportName 
                    : Path.GetFileNameWithoutExtension(this.ShowfilePath.UriString) 
                    + " " + c_defaultDspPathsExportName;
            }
            catch (Exception)
            {
                // When Path.GetFileNameWithoutExtension rejects the path string, the plain default
                // name is used instead.
                defaultFileName = c_defaultDspPathsExportName;
            }
            // The unique name is computed against the unfiltered listing of the left browser's
            // current directory with a ".csv" extension, so hidden files count toward name
            // clashes.
            this.ExportFuncs.ExportFileName =
                this.FileBrowser.LeftFileBrowser.CurrentUnfilteredDirContents
                .GetUniqueFileName(defaultFileName, ".csv", false);
        }
        #endregion
        #endregion
    }
}
