/*
 * Handles file-browser input for loading and saving CSV patch files under the patching
 * import/export directory. File commands pass to the base browser handler. Load, Save and SaveAs
 * commands are resolved to full paths, checked against the left pane's browse limit, and handed to
 * the importer or exporter. After each of these commands the browser is refreshed. m_currentPatch
 * is the shared state: it holds the display path of the last file loaded or saved as, or the
 * NoPatchName placeholder. UpdateBrowser pushes it into the GUI data and uses the placeholder to
 * inhibit saving.
 */
using System.Collections.Generic;
using System.IO;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RecallableRoutingArgs;
using PRIRORA.RecallableRouting;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
    class ToolbarListConditionSet : FileBrowserCommandHandler
    {
        /// <summary>
        /// Starts as the placeholder meaning no patch is loaded, and DisableClient resets it to
        /// that. Save leaves it unchanged, but Load and SaveAs set it.
        /// </summary>
        private string m_currentPatch = NoPatchName;
        private const string NoPatchName = "Showfile patch";

        public ToolbarListConditionSet(IFileBrowserDisplayHandler displayHandler,
            DisplayNameCreator displayNameCreator, bool enableBrowser) :
            base(displayHandler, displayNameCreator, enableBrowser)
        {
            UserTopLevelDir = SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = UserTopLevelDir;
            ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);

            // UpdateBrowser casts m_guiData with "as" and then writes to it, so it must stay a
            // RecallableRoutingFileNavigatorAssignerArgs or that cast yields null.
            m_guiData = new RecallableRoutingFileNavigatorAssignerArgs {BrowserIsEnabled = m_browserUiEnabled};
            MdReader = new MemoryTokenConditionSet();
            CreateImportExportDir();
        }

        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            if (valEvArg is FileCmdAssignerArgs)
            {
                base.InputFromDisplay(valEvArg);
            }
            else
            {
                // Input that is neither a file command nor a RecallableRoutingValueEventArgs is
                // silently ignored.
                if (valEvArg is RecallableRoutingValueEventArgs rtValEvArgs)
                {
                    switch (rtValEvArgs.RecallableRoutingCmd)
                    {
                        case RecallableRoutingCommand.Load:
                            {
                                // The argument is joined to the left pane's current directory. If
                                // the limit check throws, the importer does not run and
                                // m_currentPatch keeps its old value.
                                string fullPath = GetPathWithinBrowseLimit(m_leftBrowseDirInfo.CurPos.FullName + "\\" + rtValEvArgs.PathArgument);
                                RecallableRoutingImporter pkgImporter = new RecallableRoutingImporter();
                                pkgImporter.Import(fullPath);
                                m_currentPatch = GetDisplayPath(fullPath);
                                break;
                            }
                        case RecallableRoutingCommand.Save:
                            {
                                RecallableRoutingExporter pkgExporter = new RecallableRoutingExporter();
                                // Unlike SaveAs, the argument is not joined to the current
                                // directory, so Path.GetFullPath resolves a relative argument
                                // against the process working directory.
                                pkgExporter.Export(GetPathWithinBrowseLimit(EnsureCsvExtension(rtValEvArgs.PathArgument)));
                                break;
                            }
                        case RecallableRoutingCommand.SaveAs:
                            {
                                string exportPath = GetPathWithinBrowseLimit(EnsureCsvExtension(m_leftBrowseDirInfo.CurPos.FullName + "\\" + rtValEvArgs.PathArgument));
                                RecallableRoutingExporter pkgExporter = new RecallableRoutingExporter();
                                pkgExporter.Export(exportPath);
                                m_currentPatch = GetDisplayPath(exportPath);
                                break;
                            }
                        default:
                            break;
                    }

                    // This runs after every routing command, including unrecognised ones that
                    // reach the default branch.
                    UpdateBrowser();
                }
            }
        }

        /// <summary>
        /// Keeps only the text after the last backslash and prefixes it with the browse limit's UI
        /// path, so subfolders below the limit are dropped. For example, "C:\Lim\sub\a.csv" with
        /// UIPath "X:" gives "X:\a.csv". A path ending in a backslash throws.
        /// </summary>
        private string GetDisplayPath(string path)
        {
            int separatorIndex = path.LastIndexOf("\\", System.StringComparison.Ordinal);
            int nameStart = separatorIndex + 1;

            string fileName;
            if (separatorIndex == -1)
            {
                fileName = path;
            }
            else if (nameStart < path.Length)
            {
                fileName = path.Substring(separatorIndex + 1);
            }
            else
            {
                throw new System.IndexOutOfRangeException("startIndex is >= the path length.");
            }

            var limitDir = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);
            // The browse limit is refreshed before its UIPath is read.
            limitDir.UpdateBrowseLimit(GetBrowseLimit(limitDir));

            if (limitDir.UIPath.EndsWith("\\"))
            {
                return limitDir.UIPath + fileName;
            }
            return limitDir.UIPath + "\\" + fileName;
        }

        public override void UpdateBrowser()
        {
            var guiData = m_guiData as RecallableRoutingFileNavigatorAssignerArgs;

            guiData.CurrentPatch = m_currentPatch;
            guiData.SaveInhibited = m_currentPatch.Equals(NoPatchName);

            base.UpdateBrowser();
        }

        internal void DisableClient()
        {
            m_currentPatch = NoPatchName;
            UpdateBrowser();
        }

        protected override List<string> GetExtensionFilterList()
        {
            return new List<string> {".csv"};
        }

        private void CreateImportExportDir()
        {
            SystemFilePaths.CheckCreateDataDir(SystemFilePaths.PatchingImportExportDir);
        }

        private string GetPathWithinBrowseLimit(string path)
        {
            // GetFullPath resolves ".." segments before the prefix test, so "Lim\..\Other\x.csv"
            // is compared as "Other\x.csv" and rejected.
            string fullPath = Path.GetFullPath(path);
            string limit = Path.GetFullPath(m_leftBrowseDirInfo.Limit.FullName);
            if (!limit.EndsWith("\\"))
            {
                // The trailing separator keeps the prefix test on a folder boundary, so a limit of
                // "C:\Data" does not admit "C:\DataOld\x.csv". The comparison ignores case.
                limit += "\\";
            }
            if (!fullPath.StartsWith(limit, System.StringComparison.OrdinalIgnoreCase))
            {
                throw new System.UnauthorizedAccessException("Path is outside the browse limit.");
            }
            return fullPath;
        }

        private string EnsureCsvExtension(string path)
        {
            // The test is case-sensitive, so "a.CSV" becomes "a.CSV.csv".
            if (path.EndsWith(".csv"))
            {
                return path;
            }
            return path + ".csv";
        }
    }
}
