/*
 * Handles patch import and export commands from a file browser display and keeps the current
 * patch's path and display name. The constructor points both browser panes at the user data drive
 * and sets both top-level directories to the patching import/export directory. It also builds the
 * GUI data object and makes sure that directory exists. InputFromDisplay passes file commands to
 * the base handler and sends patch commands to an importer or exporter. It then calls
 * UpdateBrowser, which copies the patch state into the GUI data before the base refresh runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PatchRoutingArgs;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class OutlineTypeSymbolSite : FileBrowserCommandHandler
    {
        private const string DefaultPatchName = "Showfile patch";
        /// <summary>
        /// While this stays empty, UpdateBrowser builds no directory item for the current patch;
        /// only Import and ExportAs set it.
        /// </summary>
        private string m_currentPatchPath = string.Empty; //don't start out with something that looks like a real patch.
        private string m_currentPatchDisplayName = DefaultPatchName;

        public OutlineTypeSymbolSite(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator nameCreator, bool enabled) : base(displayHandler, nameCreator, enabled)
        {
            UserTopLevelDir = SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = UserTopLevelDir;
            ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            m_guiData = new PatchRoutingFileNavigatorAssignerArgs
            {
                BrowserIsEnabled = m_browserUiEnabled
            };
            
            MdReader = new ContextSiteSymbolSite();
            CreateImportExportDirectory();
        }

       

        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            // File commands go to the base handler, and this method skips its own browser refresh
            // for them.
            if (valEvArg is FileCmdAssignerArgs)
            {
                base.InputFromDisplay(valEvArg);
                return;
            }


            PatchRoutingValueEventArgs patchRoutingEventArgs = valEvArg as PatchRoutingValueEventArgs;
            if (patchRoutingEventArgs != null)
            {
                PatchRoutingCommand patchRoutingCmd = patchRoutingEventArgs.PatchRoutingCmd;
                switch (patchRoutingCmd)
                {
                    case PatchRoutingCommand.Import:
                        // The path is the left pane's current directory, a backslash and the
                        // argument, for example "C:\P" and "a.csv" giving "C:\P\a.csv"; Import
                        // adds no extension.
                        string leftFilePath = m_leftBrowseDirInfo.CurPos.FullName + @"\" + patchRoutingEventArgs.PathArgument;
                        var importer = new PatchRoutingImporter();
                        importer.DisconnectBitmap(leftFilePath);
                        m_currentPatchPath = leftFilePath;
                        m_currentPatchDisplayName = GetPatchDisplayPath(leftFilePath);
                        break;
                    case PatchRoutingCommand.Export:
                        var exporter = new PatchRoutingExporter();
                        // Export adds the extension to the bare argument without joining it to a
                        // directory, and leaves the current patch path and name unchanged.
                        exporter.DisposeFunction(AddPatchExtension(patchRoutingEventArgs.PathArgument));
                        break;
                    case PatchRoutingCommand.ExportAs:
                        string rightFilePath = AddPatchExtension(m_leftBrowseDirInfo.CurPos.FullName + @"\" + patchRoutingEventArgs.PathArgument);
                        var exporterRight = new PatchRoutingExporter();
                        exporterRight.DisposeFunction(rightFilePath);
                        m_currentPatchPath = rightFilePath;
                        m_currentPatchDisplayName = GetPatchDisplayPath(rightFilePath);
                        break;
                    case PatchRoutingCommand.Save:
                        // Save changes no state, but the refresh below still runs.
                        break;    
                }
                // Runs after every patch routing command, so the GUI data picks up any new path or
                // display name.
                UpdateBrowser();

            }

        }

        private string GetPatchDisplayPath(string filePath)
        {
            // For "C:\dir\a.csv" the last separator is at index 6, so the name is "a.csv"; a path
            // ending in a backslash throws below.
            int separatorIndex = filePath.LastIndexOf(@"\", StringComparison.Ordinal);
            int nameStart = separatorIndex + 1;
            string fileName;
            if (separatorIndex == -1)
            {
                fileName = filePath;
            }
            else if (nameStart < filePath.Length)
            {
                fileName = filePath.Substring((separatorIndex + 1));
            }
            else
            {
                throw new IndexOutOfRangeException("startIndex is >= the path length.");
            }
            // The shown path joins the file name to the UI path of the left pane's browse limit,
            // not to the file's own directory, and adds a backslash only if one is missing.
            var browserDirInfos = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);
            browserDirInfos.UpdateBrowseLimit(GetBrowseLimit(browserDirInfos));
            return browserDirInfos.UIPath.EndsWith(@"\") ? browserDirInfos.UIPath + fileName : browserDirInfos.UIPath + @"\" + fileName;
        }

        public override void UpdateBrowser()
        {
            PatchRoutingFileNavigatorAssignerArgs patchRouteFileNavArgs = m_guiData as PatchRoutingFileNavigatorAssignerArgs;
            patchRouteFileNavArgs.CurrentPatch = (m_currentPatchDisplayName);

            if (!string.IsNullOrEmpty(m_currentPatchPath))
            {
                try
                {
                    FileInfo currentCavFileInfo = new FileInfo(m_currentPatchPath);
                    patchRouteFileNavArgs.CurrentPatchDirItem = FileSystemFuncs.GetDirItem(currentCavFileInfo);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "{0} threw {1}, path: {2}", "UpdateBrowser", e.Message, m_currentPatchPath);
                    // The error is logged and then rethrown, so a bad path reaches the caller of
                    // UpdateBrowser.
                    throw;
                }
            }
            // While the display name is still the default, no patch has been imported or exported
            // as a file, so saving is blocked.
            patchRouteFileNavArgs.SaveInhibited = m_currentPatchDisplayName.Equals(DefaultPatchName);
            base.UpdateBrowser();
        }

        internal void OpenPath()
        {
            // Only the display name is reset; m_currentPatchPath keeps its value, so UpdateBrowser
            // still builds a directory item for the earlier file.
            m_currentPatchDisplayName = DefaultPatchName;
            UpdateBrowser();
        }

        /// <summary>
        /// Defines the patch file extensions for the FileBrowserCommandHandler.
        /// </summary>
        
        protected override List<string> GetExtensionFilterList()
        {
            return new List<string>() { ".csv" };
        }

        /// <summary>
        /// Create the CIO patching files directory, where the R2 & R3 user will import/export the patch file
        /// </summary>
        private void CreateImportExportDirectory()
        {
            try
            {
                Directory.CreateDirectory(SystemFilePaths.PatchingImportExportDir);
            }
            catch (Exception e)
            {
                // A failure is only logged, so construction finishes even if the directory is
                // missing.
                s_trace.TraceEvent(TraceEventType.Error, "Unable to create patching import export directory with {0}", e);
            }

        }

        /// <summary>
        /// Adds a ".csv" extension to the target filename.
        /// </summary>
        /// <param name="fileName">The target filename.</param>
        /// <returns>filename+".csv"</returns>
        private string AddPatchExtension(string fileName)
        {
            // The check is case-sensitive, so "a" becomes "a.csv" and "a.CSV" becomes "a.CSV.csv".
            if (fileName.EndsWith(".csv"))
            {
                return fileName;
            }
            return fileName + ".csv";
        }
    }
}
