/*
 * Handles file browser commands for showfiles. The constructor puts both panes on the user data
 * drive, filters file names, bars the active showfile from browsing and follows the current system
 * model so the template directories stay in step. InputFromDisplay passes plain file commands to
 * the base handler. It runs Load, Save, Unload and Rename on the server, refreshes the pane
 * listings, then calls RebuildImage. UpdateBrowser fills the shared m_guiData with the loaded
 * project's details before the base class sends the browse data. The nested display name creator
 * chooses what name each entry shows.
 */
namespace Project {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Xml.Serialization;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RalneRen;
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;

    using Utils;

    /// <summary>
    /// File browser command handler for project showfiles.
    /// </summary>
    public class ControlOptionsRegistryTree : FileBrowserCommandHandler {
        /// <summary>
        /// Display name creator for project showfiles.
        /// </summary>
        public class ProcessEditorRegistryTree : DisplayNameCreator {
            /// <summary>
            /// Make UI display name
            /// </summary>
            public override void MakeDisplayName(DirItem di) {
                // LastIndexOf gives -1 when the name has no dot, so SetNameAndExtension must
                // accept that case.
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                // Directories show their raw item name. Files show the display name from their
                // metadata, so a file with no metadata display name shows none.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }

        public ControlOptionsRegistryTree(IFileBrowserDisplayHandler displayHandler, DisplayNameCreator displayNameCreator)
        : base(displayHandler, displayNameCreator, true) {
            // This same object is reused by UpdateBrowser, which casts m_guiData back to
            // ProjectNavigatorAssignerArgs. Assigning a different type here would make that cast
            // yield null.
            m_guiData = new ProjectNavigatorAssignerArgs {
                BrowserIsEnabled = true,
            };

            UserTopLevelDir = PaneTokenStubLoader.BatchBuildProject;

            FileNameFilterTerms = new List<string> { PaneTokenStubLoader.OpenActivator };

            ChangeDisk(BrowserPaneType.Left, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.Right, FileSystemFuncs.DiskMgr.UserDataDriveName);

            MdReader = new DriveAttributeRegistryTree();

            // The active showfile path is read once, at construction, and listed as banned with
            // the reason text "Active showfile".
            string activeShowfile = Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol;

            var bannedFilePaths = new List<Tuple<string, string>>();
            bannedFilePaths.Add(new Tuple<string, string>(activeShowfile, "Active showfile"));

            BannedPathsInfo = bannedFilePaths;

            // This call runs once before the handler subscribes, so SystemTopLevelDir and
            // UserTemplatesTopLevelDir are set before GetBrowseLimit or any browse uses them.
            OnCurrentModelChanged(null, new EventArgs());

            SettingsViewer
                .SystemCapabilitiesViewer
                .TheCapabilitiesViewer
                .CurrentModel.ValueChanged += OnCurrentModelChanged;
        }

        public override void InputFromDisplay(ValueEventArgs valEvArg) {
            // The highlight is cleared for every input. Only a project command sets it again, so
            // file commands and unrecognised arguments leave it null.
            m_highlightedPath = null;

            var fca = valEvArg as FileCmdAssignerArgs;

            if (fca != null) {
                base.InputFromDisplay(valEvArg);
                return;
            }

            var project = valEvArg as ProjectCmdAssignerArgs;

            if (project != null) {
                // Rename and any exception leave rebuild true, so the finally block re-enables and
                // updates the browser. After a successful Load, Save or Unload, rebuild stays
                // false and RebuildImage sends the disabled state to the display.
                var rebuild = false;
                try {
                    var pca = valEvArg as ProjectCmdAssignerArgs;
                    // The path is kept as the highlight before the command runs, so it is still
                    // set if the command throws.
                    m_highlightedPath = pca.PathArgument;

                    var cmd = pca.ProjCmd;

                    switch (cmd) {
                        case ProjectCommand.Load:
                            Singleton<NodeRegistryTree>.Instance.Server.QuoteDisk(GetShowfilePath(pca.PathArgument));
                            break;

                        case ProjectCommand.Save:
                            Singleton<NodeRegistryTree>.Instance.Server.ProcessNetwork(GetShowfilePath(pca.PathArgument));
                            break;

                        case ProjectCommand.Unload:
                            Singleton<NodeRegistryTree>.Instance.Server.DisposeTemplate();
                            break;

                        case ProjectCommand.Rename:
                            Singleton<NodeRegistryTree>.Instance.Server.SplitStub(pca.PathArgument, pca.StringArgument);
                            rebuild = true;
                            break;

                        default:
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Bad Project command '{0}'", pca.ProjCmd);
                            // The exception is caught just below, so an unknown command ends in an
                            // error report and a rebuild rather than reaching the caller.
                            throw new GroupSettingsRegistryTree("Unknown user command");
                    }

                    // Both listings are refreshed after the server command, because Save or Rename
                    // can change the directory contents. The right pane is refreshed only when
                    // both sides are sent and it exists.
                    CallDirChanged(m_leftBrowseDirInfo.CurPos.FullName);

                    if (m_sendBothLeftAndRight && m_rightBrowseDirInfo != null) {
                        CallDirChanged(m_rightBrowseDirInfo.CurPos.FullName);
                    }
                }
                catch (Exception e) {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Input(ProjectCmdAssignerArgs): Exception {0}", e);
                    rebuild = true;

                    ReportError("Error during showfile command processing!");
                }
                finally {
                    RebuildImage(rebuild);
                }
            }
        }

        protected override string GetBrowseLimit(DirItem item) {
            // The separator check matches only the templates directory itself and its children.
            // With UserTemplatesTopLevelDir "T/M1", "T/M1/a" is limited to "T/M1", but "T/M10/a"
            // falls through to the base limit.
            if (item.ItemFullPath == UserTemplatesTopLevelDir ||
                item.ItemFullPath.StartsWith(UserTemplatesTopLevelDir + Path.DirectorySeparatorChar)) {
                return UserTemplatesTopLevelDir;
            }

            return base.GetBrowseLimit(item);
        }

        /// <summary>
        /// Appends the ".show" extension unless it is already present
        /// </summary>
        private string GetShowfilePath(string fullPath) {
            // Null, empty or whitespace-only paths are rejected with an exception.
            // InputFromDisplay catches it and reports a showfile command error.
            if (string.IsNullOrWhiteSpace(fullPath)) {
                throw new GroupSettingsRegistryTree("Invalid file name");
            }

            // When UpdateStream accepts the path, it is returned unchanged. Otherwise ".show" is
            // appended, so "shows/gig" becomes "shows/gig.show".
            if (PaneTokenStubLoader.UpdateStream(fullPath)) {
                return fullPath;
            }

            return fullPath + ".show";
        }

        /// <summary>
        /// Enables the browser and updates it, or sends the disabled state to the display
        /// </summary>
        public void RebuildImage(bool navEnabled) {
            m_browserUiEnabled = navEnabled;

            if (m_browserUiEnabled) {
                UpdateBrowser();
            }
            else {
                // When disabled, a fresh args object carrying only the disabled flag is sent, not
                // the shared m_guiData, so the project details are not resent.
                DisplayHandler.SendBrowseData(new ProjectNavigatorAssignerArgs { BrowserIsEnabled = m_browserUiEnabled });
            }
        }

        /// <summary>
        /// Update browser control
        /// </summary>
        public override void UpdateBrowser() {
            try {
                var projExtraInfo = m_guiData as ProjectNavigatorAssignerArgs;

                projExtraInfo.CurrentProjectValid = Singleton<NodeRegistryTree>.Instance.Server.State.RebuildImage;
                // The project is reset on every update, so when no valid project is loaded the
                // display receives null rather than the previous project.
                projExtraInfo.CurrentProject = null;

                if (projExtraInfo.CurrentProjectValid) {
                    var fi = new FileInfo(Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol);

                    projExtraInfo.CurrentProject = FileSystemFuncs.GetDirItem(fi);

                    var di = projExtraInfo.CurrentProject;
                    di.ItemMetaData = new FileMetadata {
                        Notes = Singleton<NodeRegistryTree>.Instance.Server.State.ResolveDockingPane,
                        SystemInfo = Singleton<NodeRegistryTree>.Instance.Server.State.LoadWindow.SystemInfoStr,
                        DisplayName = Singleton<NodeRegistryTree>.Instance.Server.State.LoadWindow.Name
                    };

                    // A project counts as a template when its directory path contains CleanPane,
                    // the same root that OnCurrentModelChanged combines with the model name for
                    // SystemTopLevelDir.
                    projExtraInfo.CurrentProjectIsTemplate = fi.DirectoryName.Contains(PaneTokenStubLoader.CleanPane);

                    projExtraInfo.CurrentProject.UpdateBrowseLimit(GetBrowseLimit(projExtraInfo.CurrentProject));
                }

                // The base update runs only after the project fields are filled, so it sends them
                // together with the listing.
                base.UpdateBrowser();
            }
            catch (Exception e) {
                // Exceptions are logged and reported to the user but not rethrown, so an event
                // caller such as RebuildImage carries on.
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateBrowser: Exception {0}", e);

                ReportError("Error during browser update!");
            }
        }

        /// <summary>
        /// Sets the template directories for the current system model
        /// </summary>
        void OnCurrentModelChanged(object param, EventArgs evArgs) {
            // Both directories take the current model's value as their last path segment. For
            // model "M1", this gives CleanPane/M1 and IncreaseProcess/M1.
            SystemTopLevelDir = Path.Combine(PaneTokenStubLoader.CleanPane, SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToString());

            UserTemplatesTopLevelDir =
                Path.Combine(PaneTokenStubLoader.IncreaseProcess, SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToString());

            PaneTokenStubLoader.ToggleConfig(UserTemplatesTopLevelDir, null, null, null);
        }
    }
}
