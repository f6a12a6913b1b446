/*
 * Handles file-browser commands for CSV patch files, rooted at the patching import/export
 * directory on the user data drive. File commands go to the base handler. Load, Save and SaveAs
 * build a path from the left pane's current directory, then run an importer or exporter. Load and
 * SaveAs also record the file's path and display name. After each patch-routing command,
 * UpdateBrowser copies that name, the file's directory item and a save-inhibit flag into the GUI
 * arguments, then refreshes the base browser.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PatchRoutingArgs;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik.Platform.FileSystem;
using SystemFilePaths = PRIRORA.UtilsLib.SystemFilePaths;
using Directory = System.IO.Directory;
using FileInfo = System.IO.FileInfo;
using Path = System.IO.Path;

namespace PatchRouting
{
    internal class LineCollectionDirectoryManager : FileBrowserCommandHandler
    {
        /// <summary>
        /// Name shown when no patch has been loaded or saved as, and while it is shown, saving is
        /// inhibited.
        /// </summary>
        private const string DefaultPatchName = "Showfile patch";

        /// <summary>
        /// Stays empty until Load or SaveAs runs, and while empty, UpdateBrowser skips the
        /// directory-item lookup.
        /// </summary>
        private string currentPatchPath = string.Empty;
        private string currentPatchName = DefaultPatchName;
        public LineCollectionDirectoryManager(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator nameCreator, bool browserUiEnabled) : base(displayHandler, nameCreator, browserUiEnabled)
        {
            UserTopLevelDir = SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = UserTopLevelDir;

            ChangeDisk(BrowserPaneType.Left, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.Right, FileSystemFuncs.DiskMgr.UserDataDriveName);

            // Must be PatchRoutingFileNavigatorAssignerArgs, because UpdateBrowser casts it with
            // "as" and uses the result without a null check.
            m_guiData = new PatchRoutingFileNavigatorAssignerArgs { BrowserIsEnabled = m_browserUiEnabled };
            MdReader = new ConfigTypeDirectoryManager();
            CreateImportExportDirectory();
        }

        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            // File commands are handled entirely by the base class, and this method does no extra
            // refresh for them.
            if (valEvArg is FileCmdAssignerArgs)
            {
                base.InputFromDisplay(valEvArg);
                return;
            }
            if (valEvArg is PatchRoutingValueEventArgs patchRoutingEvent)
            {
                var command = patchRoutingEvent.PatchRoutingCmd;
                switch (command)
                {
                    case PatchRoutingCommand.Load:
                        {
                            // The argument is a name relative to the left pane's current
                            // directory, joined with a backslash.
                            var fileName = m_leftBrowseDirInfo.CurPos.FullName + @"\" + patchRoutingEvent.PathArgument;
                            var importer = new PatchRoutingImporter();
                            importer.DisconnectEditor(fileName);
                            currentPatchPath = fileName;
                            currentPatchName = GetDisplayPath(fileName);
                        }
                        break;
                    case PatchRoutingCommand.Save:
                        var exporter = new PatchRoutingExporter();
                        // Save uses the argument as given, not joined to the pane directory, and
                        // leaves the current patch path and name unchanged.
                        exporter.BatchBuildServer (EnsureCsvExtension(patchRoutingEvent.PathArgument));
                        break;
                    case PatchRoutingCommand.SaveAs:
                        // For example, a current directory of C:\X and an argument "a" give
                        // C:\X\a.csv.
                        var csvFileName = EnsureCsvExtension(m_leftBrowseDirInfo.CurPos.FullName + @"\" + patchRoutingEvent.PathArgument);
                        var exporter1 = new PatchRoutingExporter();
                        exporter1.BatchBuildServer(csvFileName);
                        currentPatchPath = csvFileName;
                        currentPatchName = GetDisplayPath(csvFileName);
                        break;
                    case PatchRoutingCommand.Cancel:
                        break;
                }
                // Runs after every patch-routing command, including Cancel and any unlisted
                // command value.
                UpdateBrowser();
            }
        }

        /// <summary>
        /// Takes the text after the last backslash and prefixes it with the UI path of the left
        /// pane's browse limit. For example, "D:\P\x.csv" with a UI path of "User\" gives
        /// "User\x.csv", and a path with no backslash is used whole.
        /// </summary>
        private string GetDisplayPath(string path)
        {
            var separatorIndex = path.LastIndexOf(@"\", System.StringComparison.Ordinal);
            var startIndex = separatorIndex + 1;
            string fileName;
            if (separatorIndex == -1)
            {
                fileName = path;
            }
            else
            {
                // A path ending in a backslash has no file-name part, so it throws instead of
                // returning an empty name.
                if (startIndex >= path.Length)
                {
                    throw new System.IndexOutOfRangeException("startIndex is >= the path length.");
                }
                fileName = path.Substring(separatorIndex + 1);
            }
            var dirItem = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);
            dirItem.UpdateBrowseLimit(GetBrowseLimit(dirItem));
            // Adds a separator only when the UI path lacks one, so the result never contains a
            // doubled backslash.
            if (dirItem.UIPath.EndsWith(@"\"))
            {
                return dirItem.UIPath + fileName;
            }
            return dirItem.UIPath + @"\" + fileName;
        }

        public override void UpdateBrowser()
        {
            var patchRoutingFileNavigatorAssignerArgs = m_guiData as PatchRoutingFileNavigatorAssignerArgs;
            patchRoutingFileNavigatorAssignerArgs.CurrentPatch = currentPatchName;
            if (!string.IsNullOrEmpty(currentPatchPath))
            {
                try
                {
                    var fileInfo = new FileInfo(currentPatchPath);
                    patchRoutingFileNavigatorAssignerArgs.CurrentPatchDirItem = FileSystemFuncs.GetDirItem(fileInfo);
                }
                catch (System.Exception ex)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} threw {1}, path: {2}", "UpdateBrowser",
                        ex.Message, currentPatchPath);
                    // Rethrowing after logging means base.UpdateBrowser is not reached when the
                    // path cannot be resolved.
                    throw;
                }
            }
            // Save stays disabled until Load or SaveAs sets a real name, and UpdateStore turns it
            // off again.
            patchRoutingFileNavigatorAssignerArgs.SaveInhibited = currentPatchName.Equals(DefaultPatchName);
            base.UpdateBrowser();
        }

        /// <summary>
        /// Resets only the name, so currentPatchPath is kept and its directory item is still
        /// resolved in UpdateBrowser.
        /// </summary>
        internal void UpdateStore()
        {
            currentPatchName = DefaultPatchName;
            UpdateBrowser();
        }

        protected override System.Collections.Generic.List<string> GetExtensionFilterList()
        {
            return new System.Collections.Generic.List<string> { ".csv" };
        }

        private void CreateImportExportDirectory()
        {
            // Creating an existing directory is not an error, and other failures are logged and
            // swallowed so construction continues.
            try
            {
                Directory.CreateDirectory(SystemFilePaths.PatchingImportExportDir);
            }
            catch (System.Exception ex)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error,
                    "Unable to create patching import export directory with {0}", ex);
            }
        }

        private string EnsureCsvExtension(string path)
        {
            // The check is case-sensitive, so "a.CSV" becomes "a.CSV.csv".
            if (path.EndsWith(".csv"))
            {
                return path;
            }
            return path + ".csv";
        }
    }
}
