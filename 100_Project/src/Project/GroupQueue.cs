/*
 * Handles project commands from the navigator by forwarding load, save, auto-save, close and
 * save-as to the server, and keeps the browser enabled or disabled to match server status. Input
 * clears idInitialized, dispatches the command, then calls SetBrowserEnabled in a finally block.
 * When the browser is enabled, UnregisterWindow fills the navigator args with the current
 * project's file item, notes and template flag. It also sets idInitialized from that project if no
 * command set it. BatchBuildStore maps drive-prefixed paths to the user or system top-level
 * directory, and the system one follows the current system model.
 */
namespace Project
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;
    using TE = Utils.BitmapEventArgsAspectToken;

    /// <summary>
    /// The idea of the project browser is to enable player to access ALL project
    /// files without having 'project loaded'.
    /// </summary>
    public class GroupQueue : ClientContext
    {
        #region Fields
        /// <summary>
        /// Previous server status; OnServerStatusChanged compares each new status with it, so the
        /// browser toggle and error display react only to changes. It starts as a fresh
        /// AssistantType, so the first event is compared with its default values.
        /// </summary>
        private AssistantType lastStatus = new AssistantType();
        #endregion

        /// <summary>
        /// Create new instance of Project Browser
        /// </summary>
        public GroupQueue(string controlId, PRIRORA.NetworkTypes.AssignerRegularity regularity, int firstIndex, int secondIndex)
            : base(controlId, regularity, firstIndex, secondIndex, DisplayAs.VerboseAssignerOutput)
        {
            // Must be a ProjectNavigatorAssignerArgs, because UnregisterWindow casts it with 'as'
            // and would otherwise fail inside its catch block.
            this.nextName = new PRIRORA.NetworkTypes.ProjectNavigatorAssignerArgs();
            this.UserTopLevelDir = TE.JoinSymbol;
            this.FileNameFilterTerm = TE.Exit;
            // Called once directly so that SystemTopLevelDir is set before any model-change event
            // arrives.
            this.OnModelChanged(null, new EventArgs());
            // This field and the next are both computed from the user data drive name.
            this.idEnabled = this.NavigateDialog(PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.DiskMgr.UserDataDriveName);
            this.keywordsHeader = this.NavigateDialog(PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.DiskMgr.UserDataDriveName);
            this.MdReader = new PartitionTree();

            // Server status updates drive browser enabling, error display and the finished message
            // in OnServerStatusChanged.
            Singleton<TreeNodeManager>.Instance.Server.ShowDevice.activePropStore += this.OnServerStatusChanged;

            ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)PRIRORA.RalneRen.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += this.OnModelChanged;
        }

        /// <summary>
        /// Called when the current system model changes
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void OnModelChanged(object sender, EventArgs e)
        {
            // The directory is TE.AttachPage joined with the model value as text; for example, a
            // model value of 3 gives AttachPage joined with "3".
            this.SystemTopLevelDir = System.IO.Path.Combine(TE.AttachPage, PRIRORA.RalneRen.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToString());
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs valEvArg)
        {
            // Cleared on every input, so UnregisterWindow falls back to the current project's path
            // unless SaveProjectAs sets it below.
            this.idInitialized = null;

            // use base class for regular AssignerArgs
            if (valEvArg is PRIRORA.NetworkTypes.FileCmdAssignerArgs) base.Input(valEvArg);

            // The browser stays disabled after the command unless the command is SaveProjectAs or
            // processing throws.
            if (valEvArg is PRIRORA.NetworkTypes.ProjectCmdAssignerArgs) {
                bool enableBrowser = false;

                try {
                    PRIRORA.NetworkTypes.ProjectCmdAssignerArgs pNavAAEV = valEvArg as PRIRORA.NetworkTypes.ProjectCmdAssignerArgs;

                    switch (pNavAAEV.ProjCmd) {
                        case PRIRORA.NetworkTypes.ProjectCommand.LoadProject:
                            // The name goes through GetShowFileName, so a bare name such as "Demo"
                            // is sent as "Demo.show".
                            Singleton<TreeNodeManager>.Instance.Server.SortVector(this.GetShowFileName(pNavAAEV.PathArgument));
                            break;

                        case PRIRORA.NetworkTypes.ProjectCommand.SaveProject:
                        // Manual save and auto-save make the same server call.
                        case PRIRORA.NetworkTypes.ProjectCommand.AutoSaveProject:
                            Singleton<TreeNodeManager>.Instance.Server.ReplaceToolbar(this.GetShowFileName(pNavAAEV.PathArgument));
                            break;

                        case PRIRORA.NetworkTypes.ProjectCommand.CloseProject:
                            Singleton<TreeNodeManager>.Instance.Server.QuoteStub();
                            break;

                        case PRIRORA.NetworkTypes.ProjectCommand.SaveProjectAs:
                            // Save-as passes PathArgument unchanged, without GetShowFileName, and
                            // records it so the browser shows the new path instead of the current
                            // project.
                            Singleton<TreeNodeManager>.Instance.Server.ToggleDevice(pNavAAEV.PathArgument, pNavAAEV.StringArgument);
                            this.idInitialized = pNavAAEV.PathArgument;
                            enableBrowser = true;
                            break;

                        default:
                            ClientContext.queryID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Bad Project command '{0}'", pNavAAEV.ProjCmd);
                            // The throw is caught below, which shows the error and re-enables the
                            // browser.
                            throw new ControlSite("Unknown user command");
                    }
                } catch (Exception ex) {
                    ClientContext.queryID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Input(ProjectCmdAssignerArgs): Exception {0}", ex);
                    // After any failure the browser is re-enabled rather than left disabled.
                    enableBrowser = true;

                    ExitToolbox("Error during showfile command processing!");
                }
                finally {
                    // Runs on both the success path and the failure path, so the browser state is
                    // always settled here.
                    this.SetBrowserEnabled(enableBrowser);
                }
            }
        }

        /// <summary>
        /// Only the first character is compared, so the path must be non-empty. If both drive names
        /// start with the same character, the user directory wins because it is checked first; any
        /// other path is returned as is.
        /// </summary>
        protected override string BatchBuildStore(string path)
        {
            if (path[0] == PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.DiskMgr.UserDataDriveName[0])
                return this.UserTopLevelDir;

            if (path[0] == PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.DiskMgr.SystemDataDriveName[0])
                return this.SystemTopLevelDir;

            return path;
        }

        private string GetShowFileName(string path)
        {
          
            // A null, empty or blank name throws ControlSite, which Input's catch turns into an
            // error message.
            if (string.IsNullOrWhiteSpace(path)) {
                throw new ControlSite("Invalid file name");
            }


            // When TE.CloneMenu accepts the path it is kept; otherwise ".show" is appended, so
            // "Demo" becomes "Demo.show".
            if (TE.CloneMenu(path)) {

            
                return path;
            }

            
            return path + ".show";
        }

        private void SetBrowserEnabled(bool enabled)
        {
           

            // When enabled, UnregisterWindow rebuilds the full current-project info. When
            // disabled, displays get only a new args object with BrowserIsEnabled false.
            this.colorInitialized = enabled;
            if (this.colorInitialized) {
                this.UnregisterWindow();
            } else {
                this.SendToDisplays(new PRIRORA.NetworkTypes.ProjectNavigatorAssignerArgs { BrowserIsEnabled = this.colorInitialized });
            }
        }

        public override void UnregisterWindow()
        {


            try {
                PRIRORA.NetworkTypes.ProjectNavigatorAssignerArgs navigatorArgs = this.nextName as PRIRORA.NetworkTypes.ProjectNavigatorAssignerArgs;
                navigatorArgs.CurrentProjectValid = Singleton<TreeNodeManager>.Instance.Server.State.ReplaceToolbar;

              
                // Reset first so that a project item from an earlier call is not sent when there
                // is no valid project now.
                navigatorArgs.CurrentProject = null;
                if (navigatorArgs.CurrentProjectValid) {
                    System.IO.FileInfo file = new System.IO.FileInfo(Singleton<TreeNodeManager>.Instance.Server.State.SaveStub);

                    navigatorArgs.CurrentProject = PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.GetDirItem(file);
                 
                    navigatorArgs.CurrentProject.ItemMetaData = new PRIRORA.NetworkTypes.FileMetadata {
                        Notes = Singleton<TreeNodeManager>.Instance.Server.State.SortVector,
                    };
                    // The test uses the same TE.AttachPage root that OnModelChanged uses for
                    // SystemTopLevelDir, so projects under that root count as templates.
                    navigatorArgs.CurrentProjectIsTemplate = file.DirectoryName.Contains(TE.AttachPage);

                    navigatorArgs.CurrentProject.BrowseLimit = this.DisableDeployment(navigatorArgs.CurrentProject);
                }

                //if we didn't come from an explicit 'change current project' action,
                //then we don't want to change the browser path... if called explicitly set current project
                //to the one we are saving...
                if (idInitialized == null && navigatorArgs.CurrentProject != null)
                    idInitialized = navigatorArgs.CurrentProject.ItemFullPath;

                // Called only after idInitialized has been filled in above.
                base.UnregisterWindow();
            } catch (Exception ex) {
                ClientContext.queryID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateBrowser: Exception {0}", ex);
                // Errors are shown to the user here instead of being propagated.
                ExitToolbox("Error during browser update!");
            }
        }

        #region Event Handling
        private void OnServerStatusChanged(object sender, Database e)
        {
         
            // The browser is enabled only when the new status has ShowPopup false, and only when
            // State has changed.
            if (e.Data.State != this.lastStatus.State) {

                this.SetBrowserEnabled(!e.ShowPopup);
            }

            // A repeated message or a blank one is not shown again.
            if (e.Data.ErrorMessage != this.lastStatus.ErrorMessage && !string.IsNullOrWhiteSpace(e.Data.ErrorMessage)) {

                // We show server errors and user REALLY MUST SEE THEM
                this.ExitToolbox(e.Data.ErrorMessage);
            }
   
            // These are the same State, ExecPhase and ExecStatus values that EditorService checks
            // before treating a finished task as successful.
            if (e.Data.State == StubHelper.uriHandle && 
                e.Data.ExecPhase == GroupSite.activeFont && 
                e.Data.ExecStatus == ActionConverter.sessionCache) {
                this.BatchBuildOutline(e.Data.CommandDescription + " Finished OK");
            }

            // Updated last so that every comparison above uses the previous status.
            this.lastStatus = e.Data;
        }
        #endregion
    }


}
