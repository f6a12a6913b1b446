/*
 * Handles the file browser for routing patch CSVs. It serves the patching import/export directory
 * on the user data drive and lists only .csv files. Plain file commands go to the base handler.
 * Load imports the chosen file, and Export and ExportAndLoad write the current routing out.
 * currentPatch tracks the shown patch name; when it equals the default name, saving is inhibited
 * in the GUI.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RecallableRoutingArgs;
using PRIRORA.RecallableRouting;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
    internal class ReferenceProviderDatabaseEditor : FileBrowserCommandHandler
    {
        private const string DefaultPatchName = "Showfile patch";
        /// <summary>
        /// Starts equal to DefaultPatchName, so saving is inhibited until a patch is loaded or
        /// exported with a path.
        /// </summary>
        private string currentPatch = "Showfile patch";

        public ReferenceProviderDatabaseEditor(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator displayNameCreator, bool enabled)
            : base(displayHandler, displayNameCreator, enabled)
        {
            // User and system browsing share the import/export directory as their top-level root.
            UserTopLevelDir = SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = UserTopLevelDir;

            ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);

            // UpdateBrowser casts this object back to RecallableRoutingFileNavigatorAssignerArgs.
            // Replacing it with another type would make that cast yield null.
            m_guiData = new RecallableRoutingFileNavigatorAssignerArgs()
            {
                BrowserIsEnabled = m_browserUiEnabled
            };
            base.MdReader = new ConfigTreeDatabaseEditor();
            CreateImportExportDir();
        }

        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            // Ordinary file commands are handled entirely by the base class. Routing commands are
            // handled below.
            if (valEvArg is FileCmdAssignerArgs)
            {
                base.InputFromDisplay(valEvArg);
                return;
            }

            RecallableRoutingValueEventArgs valEvArgsIn = valEvArg as RecallableRoutingValueEventArgs;

            if (valEvArgsIn != null)
            {
                RecallableRoutingCommand command = valEvArgsIn.RecallableRoutingCmd;

                switch (command)
                {
                    case RecallableRoutingCommand.Load:
                        string path = m_leftBrowseDirInfo.CurPos.FullName + "\\" + valEvArgsIn.PathArgument;
                        // Rejects arguments that resolve outside the current left-pane directory,
                        // such as ones with "..", without importing.
                        if (!IsInsideDirectory(m_leftBrowseDirInfo.CurPos.FullName, path))
                        {
                            break;
                        }
                        new RecallableRoutingImporter().BatchBuildMemory(path);
                        currentPatch = GetDisplayPath(path);
                        break;
                    case RecallableRoutingCommand.Export:
                        // Writes to the argument with .csv appended, not joined to the browse
                        // directory. currentPatch is left unchanged.
                        new RecallableRoutingExporter().JoinCondition(AddCsvExtension(valEvArgsIn.PathArgument));
                        break;
                    // This case exports only; no import happens here. It then records the written
                    // file as the current patch.
                    case RecallableRoutingCommand.ExportAndLoad:
                        string newPath = AddCsvExtension(m_leftBrowseDirInfo.CurPos.FullName + "\\" + valEvArgsIn.PathArgument);
                        if (!IsInsideDirectory(m_leftBrowseDirInfo.CurPos.FullName, newPath))
                        {
                            break;
                        }
                        new RecallableRoutingExporter().JoinCondition(newPath);
                        currentPatch = GetDisplayPath(newPath);
                        break;
                    default:
                        break;
                }

                // Update Browser GUI
                UpdateBrowser();
            }
        }

        /// <summary>
        /// Takes the text after the last backslash and prefixes it with the left pane's
        /// browse-limit UI path. For example, "D:\Patches\a.csv" with UI path "USB:\Patches" gives
        /// "USB:\Patches\a.csv". A path with no backslash is used whole. A path ending in a
        /// backslash throws.
        /// </summary>
        private string GetDisplayPath(string path)
        {
            int indexOfLastSlash = path.LastIndexOf("\\", StringComparison.Ordinal);
            int indexOfNextChar = indexOfLastSlash + 1;
            string name;

            if (indexOfLastSlash == -1)
            {
                name = path;
            }
            else if (indexOfNextChar < path.Length)
            {
                name = path.Substring(indexOfLastSlash + 1);
            }
            else
            {
                throw new IndexOutOfRangeException("startIndex is >= the path length.");
            }

            DirItem lastBrowsePath = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);
            lastBrowsePath.UpdateBrowseLimit(GetBrowseLimit(lastBrowsePath));

            // Adds a separator only when the UI path lacks one, so no double backslash appears.
            if (lastBrowsePath.UIPath.EndsWith("\\"))
            {
                return lastBrowsePath.UIPath + name;
            }
            return lastBrowsePath.UIPath + "\\" + name;
        }

        public override void UpdateBrowser()
        {
            RecallableRoutingFileNavigatorAssignerArgs guiData = m_guiData as RecallableRoutingFileNavigatorAssignerArgs;
            guiData.CurrentPatch = currentPatch;
            // Saving is inhibited whenever the shown name equals the default one.
            guiData.SaveInhibited = currentPatch.Equals(DefaultPatchName);
            base.UpdateBrowser();
        }

        /// <summary>
        /// Resets the shown patch to the default name, which also inhibits saving, and refreshes
        /// the GUI.
        /// </summary>
        internal void SaveTreeNode()
        {
            currentPatch = DefaultPatchName;
            UpdateBrowser();
        }

        protected override List<string> GetExtensionFilterList()
        {
            return new List<string>{ ".csv" };
        }

        private void CreateImportExportDir()
        {
            SystemFilePaths.CheckCreateDataDir(SystemFilePaths.PatchingImportExportDir);
        }

        private static bool IsInsideDirectory(string directory, string path)
        {
            // The trailing backslash stops a sibling from matching a prefix. Without it, "C:\Pat"
            // would wrongly contain "C:\Patches\x". Both paths are normalised first, and the
            // comparison ignores case.
            string fullDirectory = System.IO.Path.GetFullPath(directory).TrimEnd('\\') + "\\";
            string fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
        }

        private string AddCsvExtension(string path)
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
