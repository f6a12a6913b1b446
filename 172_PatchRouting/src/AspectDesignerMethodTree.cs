/*
 * Presents a file browser for patch routing: it imports, exports and saves patch CSV files, and
 * passes plain file-navigation commands to the base handler. Import and Save record the chosen
 * file as the current patch path and display name; Export does not change them. UpdateBrowser
 * copies that state into the GUI args built in the constructor, then lets the base relay them.
 * Saving stays inhibited while the display name equals the default name, which it does from
 * construction until the first import or save.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PRIRORA.NetworkTypes;

using PRIRORA.NetworkTypes.PatchRoutingArgs;

using PRIRORA.PatchRouting;

using PRIRORA.TalbeVik.Platform.FileSystem;

namespace PatchRouting
{
    /// <summary>
    /// This subclasses from the track level command handler in order to present the user with the limited information
    /// it can handle. This shares some of the data between Export and Import.
    /// </summary>
    class AspectDesignerMethodTree : FileBrowserCommandHandler
    {
        #region Variable
        /// <summary>
        /// Besides its initial use, this is the sentinel UpdateBrowser compares against to set
        /// SaveInhibited.
        /// </summary>
        private const string DefaultPatchName = "Showfile patch";
        private string m_currentPatchPath = string.Empty;
        private string m_currentPatchName = "Showfile patch";
        #endregion

        #region Construction/Destruction
        /// <summary>
        /// Creates a FileBrowse object capable of executing Category 19 Commands.
        /// </summary>
        /// <param name="displayHandler">An object implementing the interface to the presentation layer.</param>
        public AspectDesignerMethodTree(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator nameCreator, Boolean browserOption) :
            base(displayHandler, nameCreator, browserOption)
        {
            // Both the user and system top-level directories point at the patch import/export
            // directory.
            this.UserTopLevelDir = PRIRORA.TempestUtils.SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = this.UserTopLevelDir;

            ChangeDisk(BrowserPaneType.Left, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.Right, FileSystemFuncs.DiskMgr.UserDataDriveName);

            // UpdateBrowser casts m_guiData back to this type, so it must stay a
            // PatchRoutingFileNavigatorAssignerArgs.
            m_guiData = new PatchRoutingFileNavigatorAssignerArgs { BrowserIsEnabled = m_browserUiEnabled };
            MdReader = new BuilderTreeMethodTree();
            CreateDataDir();
        } 
        #endregion

        #region Function
        /// <summary>
        /// Handles Category 19 Commands. 
        /// </summary>
        /// <param name="valEvArg">Parameter specific to Category 19 Commands.</param>
        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            // File commands are handled by the base alone and return before this class's
            // UpdateBrowser runs.
            if (valEvArg is FileCmdAssignerArgs) { base.InputFromDisplay(valEvArg); return; }


            PatchRoutingValueEventArgs value = valEvArg as PatchRoutingValueEventArgs;

            if (value != null)
            {
                switch (value.PatchRoutingCmd)
                {
                    case PatchRoutingCommand.Import:
                        // The argument is appended to the left pane's current directory as given;
                        // unlike Save, no .csv extension is added.
                        string selectedMetaData = m_leftBrowseDirInfo.CurPos.FullName + @"\" + value.PathArgument;
                        var importer = new PatchRoutingImporter();
                        importer.SelectDockingPane(selectedMetaData);
                        m_currentPatchPath = selectedMetaData;
                        m_currentPatchName = GetDisplayPath(selectedMetaData);

                        break;

                    case PatchRoutingCommand.Export:
                        var exporter = new PatchRoutingExporter();
                        // The export path is not joined to the left pane directory and does not
                        // become the current patch.
                        exporter.AllocateBookmark(EnsureCsvExtension(value.PathArgument));

                        break;

                    case PatchRoutingCommand.Save:
                        // For example, directory C:\data and argument "routes" give
                        // C:\data\routes.csv, while "routes.csv" is kept as is.
                        string route = EnsureCsvExtension(m_leftBrowseDirInfo.CurPos.FullName + @"\" + value.PathArgument);

                        var exporter2 = new PatchRoutingExporter();
                        exporter2.AllocateBookmark(route);
                        m_currentPatchPath = route;
                        m_currentPatchName = GetDisplayPath(route);

                        break;

                    case PatchRoutingCommand.Refresh:
                        break;
                }
                // Runs for every patch routing command, including Refresh and any command with no
                // case.
                UpdateBrowser();
            }
        }


        private string GetDisplayPath(string path)
        {
            // For "C:\a\b.csv" the last backslash is at index 4, giving child "b.csv"; a path with
            // no backslash is used whole, and a trailing backslash throws.
            int stackIndex = path.LastIndexOf(@"\", StringComparison.Ordinal);
            int takeWhile = stackIndex + 1;

            string childName;

            if (stackIndex == -1)
            {
                childName = path;
            }
            else if (takeWhile < path.Length)
            {
                childName = path.Substring(stackIndex + 1);
            }
            else
            {
                throw new IndexOutOfRangeException("startIndex is >= the path length.");
            }

            DirItem limit = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);
            // The limit is updated before its UIPath is read; with a UIPath of "Data", "b.csv"
            // displays as "Data\b.csv".
            limit.UpdateBrowseLimit(GetBrowseLimit(limit));

            return limit.UIPath.EndsWith(@"\") ? (limit.UIPath + (childName)) : (limit.UIPath + @"\" + childName);
        }

        /// <summary>
        /// Relays the current status to the GUI.
        /// </summary>
        public override void UpdateBrowser()
        {
            PatchRoutingFileNavigatorAssignerArgs cast = m_guiData as PatchRoutingFileNavigatorAssignerArgs;
            // The name is always copied, but the dir item only when a path is set;
            // ResetCurrentPatch clears the name but not the path.
            cast.CurrentPatch = m_currentPatchName;

            if (!String.IsNullOrEmpty(m_currentPatchPath))
            {
                try
                {
                    var fileInfo = new FileInfo(m_currentPatchPath);
                    cast.CurrentPatchDirItem = FileSystemFuncs.GetDirItem(fileInfo);
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} threw {1}, path: {2}",
                        "UpdateBrowser", ex.Message, m_currentPatchPath);
                    // The failure is logged with the path and rethrown, so base.UpdateBrowser is
                    // skipped.
                    throw;
                }
            }

            // The comparison is ordinal and case-sensitive, so only the exact default name
            // inhibits saving.
            cast.SaveInhibited = (m_currentPatchName.Equals(DefaultPatchName));
           
            base.UpdateBrowser();
        }


        internal void ResetCurrentPatch()
        {
            m_currentPatchName = DefaultPatchName;
            UpdateBrowser();
        }

        protected override List<String> GetExtensionFilterList()
        {
            // Only .csv files are listed in the browser.
            return new List<string> { ".csv" };
        }

        private void CreateDataDir()
        {
            // Creates the same directory that the constructor uses as the top-level browse
            // directory.
            PRIRORA.UtilsLib.SystemFilePaths.CheckCreateDataDir(PRIRORA.TempestUtils.SystemFilePaths.PatchingImportExportDir, null, null, null);
        }

        private string EnsureCsvExtension(string path)
        {
            // The check is case-sensitive, so "ROUTES.CSV" becomes "ROUTES.CSV.csv".
            return path.EndsWith(".csv") ? (path) : (path + ".csv");
        }
        #endregion
    }
}
