/*
 * Drives the patch file browser over CSV files. The constructor points both panes at the patching
 * import/export directory, sets up the GUI args and makes sure that directory exists.
 * InputFromDisplay passes file commands to the base handler and turns Load, Save and SaveAs into
 * importer or exporter calls. Load and SaveAs also record the current patch path and display name.
 * UpdateBrowser then pushes that state into the GUI args, and DisposeStore resets the name.
 */
using System;
using System.IO;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PatchRoutingArgs;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.PatchRouting;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class SymbolSiteDriveConverter : FileBrowserCommandHandler
    {
        /// <summary>
        /// Stays empty until a Load or SaveAs, and UpdateBrowser only resolves a highlighted
        /// directory item when it is non-empty.
        /// </summary>
        private string m_currentPatchPath = string.Empty;
        /// <summary>
        /// Compared with DefaultPatchName in UpdateBrowser, so saving stays inhibited until a Load
        /// or SaveAs sets a real name.
        /// </summary>
        private string m_currentPatchName = "Showfile patch";
        private const string DefaultPatchName = "Showfile patch";

        public SymbolSiteDriveConverter(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator displayNameCreator, bool enabled)
            : base(displayHandler, displayNameCreator, enabled)
        {
            // Configure the default paths & the disk used on startup.
            UserTopLevelDir = SystemFilePaths.PatchingImportExportDir;
            SystemTopLevelDir = UserTopLevelDir;
            ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);

            // Configure the rest of the GUI loadables
            m_guiData = new PatchRoutingFileNavigatorAssignerArgs
            {
                BrowserIsEnabled = m_browserUiEnabled
            };

            MdReader = new ResourceConverterDriveConverter();

            // Failures here are traced, not thrown, so construction still completes.
            CreateImportExportDir();
        }

        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            // Returns before the refresh at the end of this method.
            if (valEvArg is FileCmdAssignerArgs)
            {
                base.InputFromDisplay(valEvArg);
                return;
            }

            // Arguments of any other type are ignored, with no browser refresh.
            PatchRoutingValueEventArgs patchRoutingEvArgs = valEvArg as PatchRoutingValueEventArgs;
            if (patchRoutingEvArgs != null)
            {
                switch (patchRoutingEvArgs.PatchRoutingCmd)
                {
                    case PatchRoutingCommand.Load:
                        // Joins the left pane's current directory and the argument with a
                        // backslash, with no .csv added; for example C:\P and a.csv give
                        // C:\P\a.csv.
                        string itemPath = $"{m_leftBrowseDirInfo.CurPos.FullName}\\{patchRoutingEvArgs.PathArgument}";
                        new PatchRoutingImporter().SortVector(itemPath);
                        m_currentPatchPath = itemPath;
                        m_currentPatchName = GetUiPath(itemPath);
                        break;

                    case PatchRoutingCommand.Save:
                        // The argument is used as given, plus .csv, without joining the current
                        // directory, and the current patch path and name are left unchanged.
                        new PatchRoutingExporter().DisposeGroup(AppendCsvExtension(patchRoutingEvArgs.PathArgument));
                        break;

                    case PatchRoutingCommand.SaveAs:
                        // A SaveAs of "b" in C:\P targets C:\P\b.csv.
                        string patchName = AppendCsvExtension($"{m_leftBrowseDirInfo.CurPos.FullName}\\{patchRoutingEvArgs.PathArgument}");
                        new PatchRoutingExporter().DisposeGroup(patchName);
                        m_currentPatchPath = patchName;
                        m_currentPatchName = GetUiPath(patchName);
                        break;

                    // Does nothing, but the refresh below still runs.
                    case PatchRoutingCommand.SetNotes:
                        break;
                }
                UpdateBrowser();
            }
        }

        private string GetUiPath(string path)
        {
            // Ordinal search for the last backslash; the text after it becomes the file name.
            int separatorIndex = path.LastIndexOf("\\", StringComparison.Ordinal);
            int startIndex = separatorIndex + 1;

            string fileName;

            if (separatorIndex == -1)
            {
                fileName = path;
            }
            else if (startIndex < path.Length)
            {
                fileName = path.Substring(separatorIndex + 1);
            }
            else
            {
                // A path ending in a backslash, such as C:\P\, gives a start index equal to the
                // length and lands here.
                throw new IndexOutOfRangeException("startIndex is >= the path length.");
            }

            // The display prefix comes from the left pane's browse limit, not from the file's own
            // directory.
            DirItem limitDirItem = FileSystemFuncs.GetDirItem(m_leftBrowseDirInfo.Limit);

            limitDirItem.UpdateBrowseLimit(GetBrowseLimit(limitDirItem));

            // Check to see if directory already has \ on the end of it
            if (limitDirItem.UIPath.EndsWith(@"\"))
            {
                return limitDirItem.UIPath + fileName;
            }
            return $@"{limitDirItem.UIPath}\{fileName}";
        }

        /// <summary>
        /// Overriden base class method for updating information on the left 
        /// browser view.
        /// </summary>

        public override void UpdateBrowser()
        {
            // Relies on the constructor having set m_guiData to this type.
            var guiData = m_guiData as PatchRoutingFileNavigatorAssignerArgs;

            guiData.CurrentPatch = m_currentPatchName;
            // Show the latest loaded or saved patch file highlighted in the left GUI pane.
            if (!string.IsNullOrEmpty(m_currentPatchPath))
            {
                try
                {
                    // An invalid path makes this throw; the error is traced and rethrown to the
                    // caller.
                    var fileInfo = new FileInfo(m_currentPatchPath);
                    guiData.CurrentPatchDirItem = FileSystemFuncs.GetDirItem(fileInfo);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, @"{0} threw {1}, path: {2}", $"UpdateBrowser", e.Message, m_currentPatchPath);
                    throw;
                }
            }

            // Exact, case-sensitive match against the default name.
            guiData.SaveInhibited = m_currentPatchName.Equals(DefaultPatchName);

            base.UpdateBrowser();
        }

        /// <summary>
        /// Resets only the name, so the last path stays highlighted while saving becomes inhibited.
        /// </summary>
        internal void DisposeStore()
        {
            m_currentPatchName = DefaultPatchName;
            UpdateBrowser();
        }

        protected override List<string> GetExtensionFilterList()
        {
            return new List<string> { ".csv" };
        }
        private void CreateImportExportDir()
        {
            try
            {
                Directory.CreateDirectory(SystemFilePaths.PatchingImportExportDir);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    @"Unable to create patching import export directory with {0}", e);
            }
        }

        private string AppendCsvExtension(string path)
        {
            // The check is case-sensitive, so "x.CSV" becomes "x.CSV.csv".
            if (path.EndsWith(".csv"))
            {
                return path;
            }

            return $"{path}.csv";
        }
    }
}
