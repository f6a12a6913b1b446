using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>
    /// This class controls the overall operation of the Project GUI and menu, 
    /// holding the controller that handles the Project logic and managing 
    /// the two browsers
    /// </summary>
    public class ProjectManagerServerLayout : ToolbarTableServerLayout
    {
        /// <summary>
        /// Starts as an empty status so the first status event compares against default state and
        /// error message, and any non-empty first error is reported.
        /// </summary>
        private RegistryProviderServerLayout lastProjectStatus = new RegistryProviderServerLayout();


        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectManagerServerLayout(string name, AssignerRegularity regularity, int firstValue,
            int secondValue,
            ServerEditorServerLayout editor)
            : base(name, regularity, firstValue, secondValue, DisplayAs.PortTree, editor, true)
        {
            messageAvailableAndsyncObjectCache = new ProjectNavigatorAssignerArgs();
            UserTopLevelDir = PathDictionaryServerLayout.DetachWindow;
            FileNameFilterTerm = PathDictionaryServerLayout.InsertEditor;

            // Both browsers start on the user data drive.
            firstHandlerAndsyncObjectCache = ShowToolbox(FileSystemFuncs.DiskMgr.UserDataDriveName);
            previousUrlAndsyncObjectCache = ShowToolbox(FileSystemFuncs.DiskMgr.UserDataDriveName);
            // Sets the system top level directory from the current capabilities setting
            UpdateSystemTopLevelDir(null, new EventArgs());

            // Handlers are attached last so no status or capability event arrives before the
            // browsers and top-level directories exist.
            MdReader = new MenuItemFactoryServerLayout();
            Singleton<StubProviderServerLayout>.Instance.Server.CleanAddin.firstKeywords +=
                OnProjectStatusChanged;
            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged
                +=
                UpdateSystemTopLevelDir;
        }

        #region EventHandlers

        /// <summary>
        /// Runs at construction and whenever the capabilities setting changes, so the system drive
        /// always maps to the test path joined with the current capability value.
        /// </summary>
        private void UpdateSystemTopLevelDir(object sender, EventArgs e)
        {
            SystemTopLevelDir = Path.Combine(PathDictionaryServerLayout.TestPath,
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToString());
        }

        #endregion

        #region override: Events from GUI sent in as XXXXArgs

        /// <summary>
        /// Main event hander for commands from GUI's
        /// </summary>
        /// <param name="valEvArg">message containing actual args</param>
        protected override void Input(ValueEventArgs valEvArg)
        {
            // Cleared on every command; only the Notes command sets it again, otherwise
            // ResolveView falls back to the active project's path.
            keywordsTokenAndsyncObjectCache = null;

            // If the event concerns filesystem actions, it should be handled by the base class.
            if (valEvArg is FileCmdAssignerArgs)
            {
                // File commands leave the project browser state as the base class sets it, so the
                // enable logic below is skipped.
                base.Input(valEvArg);
                return;
            }

            // If the event is not something we know about, ignore it.
            if (valEvArg is ProjectCmdAssignerArgs)
            {
                // The browser is re-enabled here only for notes or after an error
                var notes = false;
                // Any failure in a project command is logged, shown in the status bar and leaves
                // the browser enabled so the user is not locked out.
                try
                {
                    // Commands from the project bar. File commands (e.g. "Save", "Copy",
                    // "Delete", "Rename") arrive as FileCmdAssignerArgs and are handled
                    // by the base class.
                    var cmd = valEvArg as ProjectCmdAssignerArgs;

                    // Call appropriate bit of logic
                    switch (cmd.ProjCmd)
                    {
                        // The path gets a .show extension if it lacks one; an empty or blank path
                        // throws and is reported as an error.
                        case ProjectCommand.Show:
                            // Project bar "Show *.Project" button
                            Singleton<StubProviderServerLayout>.Instance.Server.InsertSymbol(AddShowExtension(cmd.PathArgument));
                            break;

                        // New and Open share one path; the server decides whether the file is
                        // created or loaded.
                        case ProjectCommand.NewProject:
                        case ProjectCommand.OpenProject:
                            // Project Bar "+" button, sets up a new project, creating a new file
                            // and updating the browsers
                            Singleton<StubProviderServerLayout>.Instance.Server.AttachNode(AddShowExtension(cmd.PathArgument));
                            break;

                        case ProjectCommand.CloseProject:
                            // Project Bar "-" button, closes current project
                            Singleton<StubProviderServerLayout>.Instance.Server.NavigateDialog();
                            break;

                        case ProjectCommand.Notes:
                            // Open the notes editor
                            Singleton<StubProviderServerLayout>.Instance.Server.EditDrive(cmd.PathArgument, cmd.StringArgument);
                            // Remembers the notes target so ResolveView shows that item instead of
                            // the active project.
                            keywordsTokenAndsyncObjectCache = cmd.PathArgument;
                            notes = true;
                            break;

                        default:
                            ((TraceSource)ToolbarTableServerLayout.firstName).TraceEvent(TraceEventType.Error, 0,
                                "Bad Project command '{0}'", cmd.ProjCmd);
                            // Thrown inside the try, so the user sees the generic error message
                            // and the browser is re-enabled.
                            throw new TemplateServiceServerLayout("Unknown user command");
                    }

                    // Update the history of the browsers, the second one if it is in use.
                    SaveAssistant(firstHandlerAndsyncObjectCache.CurPos.FullName);
                    // The second browser is optional, so its history is only saved when it exists.
                    if (previousUrlAndsyncObjectCache != null)
                    {
                        SaveAssistant(previousUrlAndsyncObjectCache.CurPos.FullName);
                    }
                }
                catch (Exception valargsEx)
                {
                    ((TraceSource)ToolbarTableServerLayout.firstName).TraceEvent(TraceEventType.Error, 0,
                        "Input(ProjectCmdAssignerArgs): Exception {0}",
                        valargsEx);
                    notes = true;
                    ReplaceStub("Error during showfile command processing!");
                }
                finally
                {
                    // For Show, Open, New and Close the browser stays disabled until a project
                    // status change re-enables it; Notes and errors re-enable it here at once.
                    SetBrowserEnabled(notes);
                }
            }
        }
        #endregion

        #region overrides: functions called by browser logic

        /// <summary>
        /// Method declaring how to rebuild/reload "home" directories, used in browser operation
        /// </summary>
        /// <param name="drivePath">drive letter to look at for the base directory</param>
        /// <returns>full path to the authorized "home" directory</returns>
        protected override string ProcessSymbol(string drivePath)
        {
            // Only the first character is compared, so the path must be non-empty; "U:\x" matches
            // a user drive named "U:" because both start with 'U'.
            if (drivePath[0] == FileSystemFuncs.DiskMgr.UserDataDriveName[0])
            {
                return UserTopLevelDir;
            }
            else if (drivePath[0] == FileSystemFuncs.DiskMgr.SystemDataDriveName[0])
            {
                return SystemTopLevelDir;
            }
            else
            {
                // Paths on any other drive are their own home directory.
                return drivePath;
            }
        }

        #endregion

        #region private utility functions

        /// <summary>
        /// Utility function to add .show to arg if needed
        /// </summary>
        /// <param name="fileName">path to check</param>
        /// <returns>possibly "fixed" filename</returns>
        private string AddShowExtension(string fileName)
        {
            var filename = fileName;
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new TemplateServiceServerLayout("Invalid file name");
            }

            // Appends ".show" only when the name is not already recognised, so "gig" becomes
            // "gig.show" and "gig.show" stays as is.
            return PathDictionaryServerLayout.NavigateMethod(filename) ? filename : filename + ".show";
        }

        /// <summary>
        /// Enables/diables project bar button, and sets flag so that it
        /// can be enabled if control gets focus
        /// </summary>
        /// <param name="enabled"></param>
        private void SetBrowserEnabled(bool enabled)
        {
            // The flag is stored so the browser can be re-enabled when the control gets focus.
            windowInstanceAndsyncObjectCache = enabled;

            if (windowInstanceAndsyncObjectCache)
            {
                // Enabling goes through ResolveView so the browser is refreshed with current
                // project data, not just unlocked.
                ResolveView();
            }
            else
            {
                SendToDisplays(new ProjectNavigatorAssignerArgs { BrowserIsEnabled = windowInstanceAndsyncObjectCache });
            }
        }

        /// <summary>
        /// Method to update the drives' file trees to go with a new active project
        /// </summary>
        public override void ResolveView()
        {
            // Errors are logged and shown in the status bar rather than thrown, because this runs
            // from status events and from Input's finally block.
            try
            {
                ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProjectValid =
                    Singleton<StubProviderServerLayout>.Instance.Server.State.CleanAddin;
                ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProject = null;

                // A project is valid only when metadata is held and its file still exists on disk;
                // otherwise CurrentProject stays null.
                if (((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProjectValid)
                {
                    // Get directory item for file 
                    var fi = new FileInfo(Singleton<StubProviderServerLayout>.Instance.Server.State.SortReference);
                    ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProject = FileSystemFuncs.GetDirItem(fi);
                    ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProject.ItemMetaData =
                        new FileMetadata
                        {
                            Notes = Singleton<StubProviderServerLayout>.Instance.Server.State.AttachNode,
                            SystemInfo = Singleton<StubProviderServerLayout>.Instance.Server.State.ExitActivator.SystemInfoStr,
                            DisplayName = Singleton<StubProviderServerLayout>.Instance.Server.State.ExitActivator.Name
                        };

                    ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache)
                        .CurrentProjectIsTemplate =
                            fi.DirectoryName.Contains(PathDictionaryServerLayout.TestPath);
                    ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProject.UpdateBrowseLimit(
                        SortDeployment(
                            ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProject));
                }

                // Check for the case where there is no user path available,
                // and we need to show the system user's project path
                if (keywordsTokenAndsyncObjectCache == null &&
                    ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProject != null)
                {
                    // Used only when no notes target was set by the last command.
                    keywordsTokenAndsyncObjectCache =
                        ((ProjectNavigatorAssignerArgs)messageAvailableAndsyncObjectCache).CurrentProject.ItemFullPath;
                }
                // The base refresh runs after the navigator args are filled so displays receive
                // the new project data.
                base.ResolveView();
            }
            catch (Exception valargsEx)
            {
                ((TraceSource)ToolbarTableServerLayout.firstName).TraceEvent(TraceEventType.Error, 0,
                    "UpdateBrowser: Exception {0}",
                    valargsEx);
                ReplaceStub("Error during browser update!");
            }
        }
        #endregion

        #region Project Status

        /// <summary>
        /// Compares with the previous status so the browser is toggled and errors are shown only on
        /// change, not on every repeated event.
        /// </summary>
        private void OnProjectStatusChanged(object sender, StreamHelperServerLayout statusArgs)
        {
            if (statusArgs.Data.State != lastProjectStatus.State)
            {
                // The browser is disabled while the status asks for a popup.
                SetBrowserEnabled(!statusArgs.ShowPopup);
            }

            if (statusArgs.Data.ErrorMessage !=
                lastProjectStatus.ErrorMessage &&
                !string.IsNullOrWhiteSpace(statusArgs.Data.ErrorMessage))
            {
                ReplaceStub(statusArgs.Data.ErrorMessage);
            }

            if (statusArgs.Data.State == AssistantInvokerServerLayout.wrapperDisposed &&
                statusArgs.Data.ExecPhase == GroupSettingsServerLayout.syncObjectCache &&
                statusArgs.Data.ExecStatus == DriveFactoryServerLayout.activeManager)
            {
                // Reports success only for the completed, finished-phase, OK combination.
                FindNetwork(statusArgs.Data.CommandDescription + " Finished OK");
            }

            // Stored last so every check above compares against the previous event.
            lastProjectStatus = statusArgs.Data;
        }

        #endregion Project Status

        /// <summary>
        /// A specific viewer for config files.
        /// </summary>
        /// <remarks>
        /// Has a different pane for when nothing is selected.
        /// </remarks>
        public class ConfigLoaderServerLayout : ServerEditorServerLayout
        {
            public ConfigLoaderServerLayout()
                : base()
            { }

            /// <summary>
            /// Assumes the name has an extension; without a dot LastIndexOf returns -1.
            /// </summary>
            public override void EnablePane(DirItem item)
            {
                // We get a dircontent passed in
                LoadPage(item, item.ItemName.LastIndexOf('.'));
                // Files need metadata with a display name; directories keep their own name.
                item.UIName = item.IsDirectoryType ? item.ItemName : item.ItemMetaData.DisplayName;
            }
        }
    }

}
