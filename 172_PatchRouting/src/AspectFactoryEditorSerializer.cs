using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PatchRoutingArgs;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PatchRouting {
    /// <summary>
    /// Handler for file system requests by a FileBrowser GUI
    /// </summary>
    /// <inheritdoc />
    internal class AspectFactoryEditorSerializer : FileBrowserCommandHandler {
        /// <summary>
        /// Patch name shown while no patch file is open
        /// </summary>
        private const string NoPatchName = "Showfile patch";

        /// <summary>
        /// Full path of the current patch file
        /// </summary>
        private string currentPatchPath = string.Empty;

        /// <summary>
        /// Display name of the current patch
        /// </summary>
        private string currentPatchName = NoPatchName;                         

        /// <summary>
        /// Initializes an instance of <see cref="AspectFactoryEditorSerializer"/>.
        /// </summary>
        /// <param name="parentUri">the display that this file dialog will
        /// be opened in</param>
        /// <param name="cancelAvailable">A function that determines the display name
        /// of a directory or file</param>
        /// <param name="containerDisposed">Passed on to the base handler</param>
        public AspectFactoryEditorSerializer(IFileBrowserDisplayHandler parentUri, DisplayNameCreator cancelAvailable, bool containerDisposed)
            : base(parentUri, cancelAvailable, containerDisposed) {
            // Imports and exports both start at the patching import/export directory, which is
            // also the browse limit for users and for the system.
            UserTopLevelDir = SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = UserTopLevelDir;

            // Both panes open on the user data drive, so the left pane's current position is the
            // base for Import and SaveNamed paths.
            ChangeDisk(BrowserPaneType.LeftBrowse, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightBrowse, FileSystemFuncs.DiskMgr.UserDataDriveName);

            // UpdateBrowser casts m_guiData to this type, so it must be set here before any update
            // runs.
            m_guiData = new PatchRoutingFileNavigatorAssignerArgs {
                BrowserIsEnabled = m_browserUiEnabled               //Assigns base GUI editing boolean flag to current instance's variable
            };

            MdReader = new AspectStackEditorSerializer();

            // This runs last and only logs on failure, so a directory that can't be created does
            // not stop construction.
            CreateImportExportDir();
        }

        /// <inheritdoc />
        /// <see cref="FileBrowserCommandHandler.InputFromDisplay"/>
        /// <param name="valEvArg"></param>
        public override void InputFromDisplay(ValueEventArgs valEvArg) {
            // Plain file dialog commands go to the base handler; any other event type is ignored
            // and does not refresh the browser.
            switch (valEvArg) {
                case FileCmdAssignerArgs _:
                    base.InputFromDisplay(valEvArg);        //Default FileDialog
                    break;
                case PatchRoutingValueEventArgs patchRoutingArgs: {
                        var command = patchRoutingArgs.PatchRoutingCmd;     //Dispatch on the patch routing command
                        switch (command) {                          //switch on each command type to direct processing of each output command
                            case PatchRoutingCommand.Import: {
                                    // The path is built from the left pane's current folder, not
                                    // the right pane's, so a file picked in the right pane is
                                    // looked up in the left folder.
                                    string pathToFile = m_leftBrowseDirInfo.CurPos.FullName + @"\" + patchRoutingArgs.PathArgument;
                                    new PatchRoutingImporter().LoadMenu(pathToFile);                //Imports the patch file
                                    // The path and name are recorded only after LoadMenu returns,
                                    // so a failed import leaves the previous patch as current.
                                    currentPatchPath = pathToFile;                                   //Holds the current patch path
                                    currentPatchName = GetPatchDisplayName(pathToFile);                   //Patch name shown in the GUI
                                    break;
                                }
                            case PatchRoutingCommand.QuickSave: {                               //Quick save overwrites current patch
                                    // QuickSave uses PathArgument as given, without the browse
                                    // folder, and does not change the current patch name or path.
                                    new PatchRoutingExporter().GenerateAssembly(AddCsvExtension(patchRoutingArgs.PathArgument));
                                    break;
                                }
                            case PatchRoutingCommand.SaveNamed: {
                                    // The extension is added to the full path, so "mix" becomes
                                    // "<folder>\mix.csv" and "mix.csv" stays as it is.
                                    string name = AddCsvExtension(m_leftBrowseDirInfo.CurPos.FullName + @"\" + patchRoutingArgs.PathArgument);
                                    new PatchRoutingExporter().GenerateAssembly(name);    //Default patch name extension given
                                    currentPatchPath = name; 
                                    currentPatchName = GetPatchDisplayName(name);
                                    break;
                                }
                            case PatchRoutingCommand.ConnectShow: {         //No action
                                    break;
                                }
                        }
                        // Every patch routing command refreshes the browser, ConnectShow included.
                        UpdateBrowser();
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the display name of a patch from its file name and the UI path of the browse limit
        /// </summary>
        /// <param name="path">string</param>
        /// <returns>string</returns>
        private string GetPatchDisplayName(string path) {
            var i = path.LastIndexOf(@"\", StringComparison.Ordinal); ;
            var startIndex = i + 1;
            string fileNameFromPath;

            // With no backslash the whole string counts as the file name.
            if (i == -1) {
                fileNameFromPath = path;
            } else
            if (startIndex < path.Length) {
                fileNameFromPath = path.Substring(i + 1);
            }
            else
                throw new IndexOutOfRangeException("startIndex is >= the path length.");


            // The displayed folder is the left pane's browse limit, not the folder the file came
            // from, so "C:\a\b\mix.csv" shows as "<limit UI path>\mix.csv".
            var newDirItem = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);
            newDirItem.UpdateBrowseLimit(GetBrowseLimit(newDirItem));

            return (newDirItem.UIPath.EndsWith(@"\")) ? newDirItem.UIPath + fileNameFromPath : newDirItem.UIPath + @"\" + fileNameFromPath;
        }

        /// <summary>
        /// Updates the current patch data for the GUI, then the browser
        /// </summary>
        public override void UpdateBrowser() {
            PatchRoutingFileNavigatorAssignerArgs prFileBrowser = m_guiData as PatchRoutingFileNavigatorAssignerArgs;

            prFileBrowser.CurrentPatch = currentPatchName;                     //Sets label in the GUI to the current patch name

            //Null check on path string variable
            if (string.IsNullOrEmpty(currentPatchPath) == false) {
                try {
                    FileInfo cFileInfo = new FileInfo(currentPatchPath);
                    prFileBrowser.CurrentPatchDirItem = FileSystemFuncs.GetDirItem(cFileInfo);
                }
                catch (Exception e) {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "{0} threw {1}, path: {2}", nameof(UpdateBrowser), e.Message, currentPatchPath);
                    // The error is logged and then rethrown, so the caller still sees the failure
                    // and the base update is skipped.
                    throw;
                }
            }
            // Saving is greyed out whenever the name is the placeholder, whatever path is still
            // stored.
            prFileBrowser.SaveInhibited = currentPatchName.Equals(NoPatchName);  //Save is grayed out when current patch session equals 'Showfile patch'

            base.UpdateBrowser();
        }

        internal void CloseRegistry() {
            // Only the name is reset and the old path is kept, but the placeholder name alone is
            // enough to grey out saving.
            currentPatchName = NoPatchName;
            UpdateBrowser();
        }

        /// <summary>
        /// Limits view to only csv files
        /// </summary>
        /// <returns>List of csv as strings</returns>
        protected override List<string> GetExtensionFilterList() {
            return new List<string> {
                ".csv"
            };
        }

        /// <summary>
        /// Creates the patching import export directory and logs exception when it fails
        /// </summary>
        private void CreateImportExportDir() {
            try {
                Directory.CreateDirectory(SystemFilePaths.PatchingImportExportDir);     //Creates path if it doesn't exist
            }
            catch (Exception e) {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unable to create patching import export directory with {0}", e);
            }
        }

        /// <summary>
        /// Appends the .csv extension to the path when it is missing
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string AddCsvExtension(string path) {
            return (path.EndsWith(".csv")) ? path : path + ".csv";
        }                                                                                  
    }
}
