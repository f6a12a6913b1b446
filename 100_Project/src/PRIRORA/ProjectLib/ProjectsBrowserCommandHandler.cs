namespace PRIRORA.ProjectLib
{
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.TalbeVik.Platform.FileSystem;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Browser command handler for show files: routes file commands to the base handler and
    /// show-level commands (save, load, clear all, notes) to the project server.
    /// </summary>
    public class ProjectsBrowserCommandHandler : FileBrowserCommandHandler, IProjectCallback
    {
        #region non public name creator class
        /// <summary>
        /// Builds the browser label: directories keep their item name, files show the display name
        /// from their metadata.
        /// </summary>
        public class NameCreator : DisplayNameCreator
        {
            public NameCreator()
                : base()
            {

            }

            /// <summary>
            /// Used to set the user-friendly UI name (displayed in the browser) 
            /// for the passed DirItem.
            /// </summary>
            /// <param name="di">The DirItem to set the name on.</param>
            public override void MakeDisplayName(DirItem di)
            {
                // LastIndexOf splits at the final dot, so "a.b.show" gives the extension ".show";
                // a name with no dot passes -1.
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                // Files depend on ItemMetaData being set before this call; directories never read
                // it.
                di.UIName = di.IsDirectoryType? di.ItemName :
                     di.ItemMetaData.DisplayName;
            }

        }
        #endregion

        #region Member variables
        //Use a FileCommandBlockingDialogLauncher to prevent modal dialogs 
        //from surfacing when the project is loading, etc
        private readonly FileCommandBlockingDialogLauncher
            m_dialogLauncher = new FileCommandBlockingDialogLauncher();
        #endregion Member variables

        /// <summary>
        /// Both panes start on the user data drive under the user projects directory, and the
        /// top-level dirs are built once before the model-change handler is attached.
        /// </summary>
        public ProjectsBrowserCommandHandler  (IFileBrowserDisplayHandler handler, DisplayNameCreator dnc)
            : base(handler, dnc, true)
        {
            // m_guiData must be a ProjectNavigatorAssignerArgs; UpdateBrowser only fills project
            // fields when it is.
            m_guiData = new ProjectNavigatorAssignerArgs();
            ((ProjectNavigatorAssignerArgs)m_guiData).BrowserIsEnabled = true;
            UserTopLevelDir = SystemFilePaths.UserProjectsDir;
            ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            //Set the metadata reader to the Project-type reader
            MdReader = new ProjectMetadataReader();
            //Hide the assistant rectangle when a browser command is happening
            CommandInProgressChanged += HideAssistant;

            //Make the initial top-level dirs based on what model we think it is
            UpdateTopLevelDirs(null,EventArgs.Empty);

            //Add callback to handle system model updates, to update top-level system projects dir
            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel)
               .ValueChanged += UpdateTopLevelDirs;

            // Registers for LoadEnd so the load argument set before a load is cleared once the
            // load finishes.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks
                .AddCallback(CallbackOpType.LoadEnd, this);
        }

        /// <summary>
        /// The main entry point to input to the Top-level, where all of 
        /// the browser inputs go to have their commands dispatched.
        /// </summary>
        /// <param name="e">
        /// Should actually be of type ProjectCmdAssignerArgs which was 
        /// constructed in the appropriate Assigner based on user interactions.
        /// </param>
        public override void InputFromDisplay(ValueEventArgs e)
        {
            // The highlight is cleared on every input; only SetFilenameMetadata sets it again
            // below.
            m_highlightedPath = null;
            if (e is FileCmdAssignerArgs)
            {
                base.InputFromDisplay(e);
            }
            else if (e is ProjectCmdAssignerArgs args)
            {
                // Buttons stay disabled while a save or load is running; they are enabled only
                // when the command did not start, the notes were set, or an error was caught.
                bool enableButtons = false;
                try
                {
                    switch (args.ProjCmd)
                    {
                        case ProjectCommand.SaveAs:
                        case ProjectCommand.Load:
                            // ExecuteFileCommand returns false when it refuses to launch, so the
                            // buttons are enabled again right away.
                            enableButtons = !ExecuteFileCommand(args.ProjCmd, args.PathArgument, args.OriginInfoStr, args.StringArgument);
                            break;
                        // ClearAll leaves enableButtons false, so the buttons stay disabled after
                        // it is sent.
                        case ProjectCommand.Clear:
                            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll(args.OriginInfoStr);
                            break;
                        case ProjectCommand.SetNotes:
                            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSetProjectNotes(args.PathArgument, args.StringArgument, args.OriginInfoStr);
                            m_highlightedPath = args.PathArgument;
                            enableButtons = true;
                            break;
                        default:
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Bad Project command '{0}'", args.ProjCmd);
                            // Unknown commands go to the catch below, which reports the error and
                            // enables the buttons.
                            throw (new ProjectCommandException("Unknown user command"));
                    }
                    //Force updates
                    CallDirChanged(m_leftBrowseDirInfo.CurPos.FullName);
                    // The right pane is refreshed only when both panes are sent and it exists; the
                    // left pane is always refreshed.
                    if (m_sendBothLeftAndRight && m_rightBrowseDirInfo != null)
                        CallDirChanged(m_rightBrowseDirInfo.CurPos.FullName);
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Input(ProjectCmdAssignerArgs): Exception {0}", ex);
                    enableButtons = true;
                    ReportError("Error during showfile command processing!");
                }
                finally
                {
                    // Runs on every path, including exceptions, so the browser UI state is always
                    // set after a project command.
                    SetBrowserUiEnabled(enableButtons);
                }
            }
        }

        /// <summary>
        /// Executes a save or load command, unless clients are being restored
        /// </summary>
        /// <param name="projCmd">The command to execute</param>
        /// <param name="pathArgument">
        /// The path name as typed in
        /// </param>
        /// <param name="originInfoStr">Where the command came from</param>
        /// <param name="stringArgument">The load argument</param>
        /// <returns>True if the command was launched, false otherwise</returns>
        private bool ExecuteFileCommand(ProjectCommand projCmd,
            string pathArgument, 
            string originInfoStr, string stringArgument)
        {
            // Save and load are refused while clients are being restored; the user sees an error
            // and nothing is sent.
            if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.ActiveRestoreInProgress)
            {
                s_trace.TraceEvent(TraceEventType.Warning,
                    0,
                    string.Format("Cannot launch {0} (path \"{1}\") from \"{2}\" if client(s) are being restored!",
                        projCmd, pathArgument, originInfoStr));
                ReportError(
                    string.Format("Unable to complete this {0} command as there are some clients being restored.",
                        projCmd.ToDescription()));

                return false;
            }

            switch (projCmd)
            {
                case ProjectCommand.SaveAs:
                    Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(MakeProjectFileName(pathArgument),
                        originInfoStr);
                    break;

                case ProjectCommand.Load:
                    // The load argument must be set before UserLoadAll; it is cleared in
                    // DoCallback on LoadEnd.
                    string loadFileName = MakeProjectFileName(pathArgument);
                    Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.AddLoadArgument(stringArgument);
                    Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(loadFileName,
                        originInfoStr);
                    break;

                default:
                    throw (new ArgumentException("Bad cmd: " + projCmd));
            }

            return true;
        }

        /// <summary>
        /// Gets the browse limit for this project/package item.
        /// Browse limit is the 'root' beyond which one cannot browse backwards.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>User templates top-level dir if item is located in it, 
        /// the base browse limit otherwise.
        /// </returns>
        protected override string GetBrowseLimit(DirItem item)
        {
            // Items under the user templates dir cannot be browsed above that dir. The check
            // matches the dir itself or a path below it.
            if (item.ItemFullPath == UserTemplatesTopLevelDir ||
                item.ItemFullPath.StartsWith(UserTemplatesTopLevelDir + Path.DirectorySeparatorChar))
            {
                return UserTemplatesTopLevelDir;
            }

            return base.GetBrowseLimit(item);
        }

        /// <summary>
        /// Used when navigating the projects browser, this function gets the extension(s) that will be 
        /// allowed to show in the browser panes as 'files'.
        /// </summary>
        /// <returns>A list of valid extensions, with the '.' included, 
        /// to let through the browser filter</returns>
        protected override List<string> GetExtensionFilterList()
        {
            // Only ".show" files appear as files in the browser panes; this matches the extension
            // MakeProjectFileName adds.
            return new List<string> { ".show" };
        }

        /// <summary>
        /// Used to make a proper projects file name, adding a default extension if appropriate.
        /// Will throw on error.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>The valid, properly-extended name</returns>
        private string MakeProjectFileName(string fileName)
        {
            string retVal;
            // Null, empty or whitespace-only names throw, so no save or load runs with an empty
            // path.
            if (string.IsNullOrWhiteSpace(fileName))
                throw (new ProjectCommandException("Invalid file name"));
            if (SystemFilePaths.ProjectExtensionValid(fileName))
            {
                retVal = fileName;
            }
            else
            {
                // For example "gig" becomes "gig.show"; a name that already has a valid extension
                // is kept as it is.
                retVal = fileName + ".show";
            }
            return retVal;
        }

        public override void UpdateBrowser()
        {
            try
            {
                // Fills the current-project fields before the base refresh, so displays get them
                // in the same update.
                if (m_guiData is ProjectNavigatorAssignerArgs nav)
                {
                    nav.CurrentProjectValid = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid;
                    nav.CurrentProject = null;
                    if (nav.CurrentProjectValid)
                    {
                        FileInfo fi = new FileInfo(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath);
                        // A root path has no DirectoryName; in that case CurrentProject stays null
                        // even though the path is valid.
                        if (fi.DirectoryName != null)
                        {
                            nav.CurrentProject = FileSystemFuncs.GetDirItem(fi);
                            nav.CurrentProject.ItemMetaData = new FileMetadata { Notes = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectNotes,
                                                                                 SystemInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.Metadata.SystemInfoStr,
                                DisplayName = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.Metadata.Name }; ;

                            // Metadata must be assigned first because MakeDisplayName reads
                            // DisplayName from it for files.
                            DisplayNameCreator.MakeDisplayName(nav.CurrentProject);
                            // A show is treated as a template when its folder path contains the
                            // system projects dir or the user template projects dir.
                            nav.CurrentProjectIsTemplate = fi.DirectoryName.Contains(SystemFilePaths.SystemProjectsDir) ||
                                                           fi.DirectoryName.Contains(SystemFilePaths.UserTemplateProjectsDir);
                            nav.CurrentProject.UpdateBrowseLimit(GetBrowseLimit(nav.CurrentProject));
                        }
                    }
                }
                base.UpdateBrowser();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateBrowser: Exception {0}", ex);
                ReportError("Error during browser update!");
            }
        }

        public void SetHighlightedFilePath(string path)
        {
            m_highlightedPath = path;
        }

        #region private methods

        /// <summary>
        /// To be invoked whenever the system model changes - updates the system and user templates
        /// top-level directories and creates the user templates directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateTopLevelDirs(object sender, EventArgs e)
        {
            // Both top-level dirs take a subfolder named after the current system model, so a
            // model change moves them.
            SystemTopLevelDir = Path.Combine(SystemFilePaths.SystemProjectsDir, 
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToString());
           
            UserTemplatesTopLevelDir = Path.Combine(SystemFilePaths.UserTemplateProjectsDir,
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToString());

            // Failing to create the directory is only traced, so a model change never throws from
            // this handler.
            try
            {
                Directory.CreateDirectory(UserTemplatesTopLevelDir);
            }
            catch(Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error,
                    $"Unable to create user templates top-level directory with {ex}");
            }
        }
        /// <summary>
        /// Hide the assistant display while a file or Project-level command is 
        /// in progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideAssistant(object sender, CommandProgressEventArgs e)
        {
            m_dialogLauncher.SetCommandInProgress(e.Command);
        }

        #endregion private functions

        /// <summary>
        /// Only LoadEnd is handled; other callback types are ignored.
        /// </summary>
        void IProjectCallback.DoCallback(ProxyClientDetails client, CallbackOpType opType)
        {
            if (opType == CallbackOpType.LoadEnd)
            {
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.ClearLoadArgument();
            }
        }
    }
}
