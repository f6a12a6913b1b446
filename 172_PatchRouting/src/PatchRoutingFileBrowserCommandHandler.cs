/*
 * Runs a file browser over patch CSV files, rooted in the patching import/export directory on the
 * user data drive. Commands from the display either go to the base file browser or are handled
 * here as patch routing import or export. Importing a file, or exporting into the selected
 * directory, records that file as the current patch. UpdateBrowser then copies the current patch
 * into the GUI data and inhibits saving while the name is still the default. ResetCurrentPatch
 * puts the name back to the default.
 */
using System.Diagnostics;
using PRIRORA.TempestUtils;
using System.IO;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PatchRoutingArgs;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.PatchRouting;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    class PatchRoutingFileBrowserCommandHandler : FileBrowserCommandHandler
    {
        /// <summary>
        /// Shown until a patch is imported or exported to a selected file; UpdateBrowser compares
        /// against it to decide SaveInhibited.
        /// </summary>
        const string NoPatchName = "Showfile patch";
        /// <summary>
        /// While this is empty, UpdateBrowser skips looking up the current patch's directory item.
        /// </summary>
        string m_currentPatchPath = string.Empty;
        string m_currentPatchName = NoPatchName;

        public PatchRoutingFileBrowserCommandHandler(IFileBrowserDisplayHandler displayHandler,
            DisplayNameCreator displayNameCreator,
            bool userDataOnly)
            : base(displayHandler, displayNameCreator, userDataOnly)
        {
            UserTopLevelDir = SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = UserTopLevelDir;

            ChangeDisk(BrowserPaneType.LEFT, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RIGHT, FileSystemFuncs.DiskMgr.UserDataDriveName);

            // UpdateBrowser casts m_guiData back to this type, so the field must keep holding it.
            m_guiData = new PatchRoutingFileNavigatorAssignerArgs
            {
                BrowserIsEnabled = m_browserUiEnabled
            };

            MdReader = new OutlineHelperOutlineAttribute();

            // Failures here are traced rather than thrown, so construction still completes.
            EnsureImportExportDirExists();
        }

        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            if (valEvArg is FileCmdAssignerArgs)
            {
                // The base class handles file commands completely; returning skips the refresh at
                // the end of this method.
                base.InputFromDisplay(valEvArg);
                return;
            }

            if (valEvArg is PatchRoutingValueEventArgs ev)
            {
                switch (ev.PatchRoutingCmd)
                {
                    case PatchRoutingCommand.IMPORT_SELECTED:
                        // The file name from the display is joined to the left pane's current
                        // directory with a backslash.
                        var patchCsv = m_leftBrowseDirInfo.CurPos.FullName + "\\" + ev.PathArgument;
                        var importer = new PatchRoutingImporter();
                        importer.CopyBuilder(patchCsv);

                        // This runs only after CopyBuilder returns, so a failed import leaves the
                        // previous current patch in place.
                        m_currentPatchPath = patchCsv;
                        m_currentPatchName = GetDisplayPath(patchCsv);

                        break;
                    // The path argument is used as given, with .csv appended if missing; the
                    // current patch is not changed.
                    case PatchRoutingCommand.EXPORT_SYSTEM:
                        var exporter = new PatchRoutingExporter();
                        exporter.RegisterTreeNode(EnsureCsvExtension(ev.PathArgument));

                        break;
                    case PatchRoutingCommand.EXPORT_SELECTED:
                        var filename = EnsureCsvExtension(m_leftBrowseDirInfo.CurPos.FullName + "\\" + ev.PathArgument);
                        exporter = new PatchRoutingExporter();
                        exporter.RegisterTreeNode(filename);

                        m_currentPatchPath = filename;
                        m_currentPatchName = GetDisplayPath(filename);

                        break;
                    case PatchRoutingCommand.DELETE_SELECTED:
                        // Nothing is deleted here, but the browser is still refreshed below.
                        break;
                }

                UpdateBrowser();
            }
        }

        /// <summary>
        /// Keeps only the file name and prefixes it with the UI path of the left pane's browse
        /// limit. For example, ...\sub\a.csv under a limit shown as "X:\Patches" becomes
        /// "X:\Patches\a.csv", so any subdirectories in between are not shown.
        /// </summary>
        string GetDisplayPath(string path)
        {
            var startIndex = path.LastIndexOf(@"\", StringComparison.Ordinal);
            var regionLength = startIndex + 1;

            string fnOnly;
            // A path without a backslash is treated as a bare file name.
            if (startIndex == -1)
            {
                fnOnly = path;
            }
            else if (regionLength < path.Length)
            {
                fnOnly = path.Substring(startIndex + 1);
            }
            else
            {
                // A path ending in a backslash has no file name after it.
                throw new IndexOutOfRangeException("startIndex is >= the path length.");
            }

            var parentDirItem = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);
            // The browse limit is applied to the directory item before its UIPath is read.
            parentDirItem.UpdateBrowseLimit(GetBrowseLimit(parentDirItem));

            // This avoids a doubled separator when the UI path already ends in a backslash.
            if(parentDirItem.UIPath.EndsWith(@"\"))
            {
                return parentDirItem.UIPath + fnOnly;
            }

            return parentDirItem.UIPath + @"\" + fnOnly;
        }

        public override void UpdateBrowser()
        {
	        var patchRoutingFileNavigatorAssignerArgs = m_guiData as PatchRoutingFileNavigatorAssignerArgs;
            patchRoutingFileNavigatorAssignerArgs.CurrentPatch = m_currentPatchName;
            if (!string.IsNullOrEmpty(m_currentPatchPath))
            {
                try
                {
                    var activeFile = new FileInfo(m_currentPatchPath);
                    patchRoutingFileNavigatorAssignerArgs.CurrentPatchDirItem =
                        FileSystemFuncs.GetDirItem(activeFile);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "{0} threw {1}, path: {2}",
                        "UpdateBrowser", e.Message, m_currentPatchPath);
                    // The error is traced and then rethrown, so a bad path propagates to the
                    // caller, including InputFromDisplay.
                    throw;
                }
             }

            // Saving stays disabled until a patch has actually been imported or exported to a
            // selected file.
            patchRoutingFileNavigatorAssignerArgs.SaveInhibited = m_currentPatchName.Equals(NoPatchName);

            // The base is called last, so it sees the patch fields set above.
            base.UpdateBrowser();
        }

        internal void ResetCurrentPatch()
        {
            // Only the name is reset; m_currentPatchPath keeps its last value, so UpdateBrowser
            // still looks up that file's directory item.
            m_currentPatchName = NoPatchName;

            UpdateBrowser();
        }

        protected override List<string> GetExtensionFilterList()
        {
            List<string> extFilterList = new List<string>();
            extFilterList.Add(".csv");

            return extFilterList;
        }

        void EnsureImportExportDirExists()
        {
            // make sure the directory exists
            try
            {
                Directory.CreateDirectory(SystemFilePaths.PatchingImportExportDir);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, "Unable to create patching import export directory with {0}", ex);
                return;
            }
        }

        /// <summary>
        /// The check is case-sensitive, so "a.CSV" becomes "a.CSV.csv".
        /// </summary>
        string EnsureCsvExtension(string path)
        {
            if (path.EndsWith(".csv"))
            {
                return path;
            }
            return path + ".csv";
        }
    }
}
