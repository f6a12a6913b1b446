/*
 * Drives the project navigator by turning project commands into calls on
 * ClientResolver.Instance.Server and mapping drive-name paths to user or system top directories.
 * It also publishes navigator state to its displays. Input passes file commands to the base class,
 * handles project commands itself, and then enables or disables the browser. Enabling fills the
 * shared ProjectNavigatorAssignerArgs from Server.State in BatchBuildPackage before the base
 * refresh. Server database events toggle the browser, show new error messages and report finished
 * commands, each compared with the previous event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{ 
    public class OutlineHelper : ConfigService
	{
		
		
        /// <summary>
        /// Needs ClientResolver.Instance.Server to exist, because it subscribes to an event on it.
        /// The system directory is computed once here and again whenever the capabilities model
        /// value changes.
        /// </summary>
        public OutlineHelper(string name, AssignerRegularity regularity, int schemeKey, int dataType)
            : base(name, regularity, schemeKey, dataType, DisplayAs.Squeezeable|DisplayAs.Others)
		{

			values = new ProjectNavigatorAssignerArgs();

            UserTopLevelDir = BookmarkTreePaneSite.BatchBuildRegistry;
			FileNameFilterTerm = BookmarkTreePaneSite.DeployMenuItem;
			
			UpdateSystemTopLevelDir(null, new EventArgs()); // prime it
			
			childUrl = UnregisterDockingPane(FileSystemFuncs.DiskMgr.UserDataDriveName);
			wrapperCollection = UnregisterDockingPane(FileSystemFuncs.DiskMgr.UserDataDriveName);
			MdReader = new ToolbarType();

            ClientResolver.Instance.Server.CloseConfig.nameLength += OnDatabaseChanged;

			((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged +=UpdateSystemTopLevelDir;
		}
		private void UpdateSystemTopLevelDir(object sender,EventArgs e)
		{
			// The system top directory is the ReplacePage folder plus the current capabilities
			// value as text, so changing that value moves where system paths resolve.
			SystemTopLevelDir = Path.Combine(BookmarkTreePaneSite.ReplacePage, SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToString());
		}

		protected override void Input(ValueEventArgs valEvArg)
		{
            // Cleared on each input so that only a rename in this call sets it; otherwise
            // BatchBuildPackage fills it from the current project.
            currentPath = null;
			
			FileCmdAssignerArgs apiCmd = valEvArg as FileCmdAssignerArgs;
			if(apiCmd != null)
			{
				base.Input(valEvArg);
			}

            if(valEvArg is ProjectCmdAssignerArgs)
			{
			    // Only a rename or a failure enables the browser at once. New, open and close send
			    // a disabled state, and the browser is enabled again when a database state change
			    // arrives with ShowPopup false.
			    bool reqPanel = false;
			    try
			    {
			        var pdApiCmd = valEvArg as ProjectCmdAssignerArgs;
			        switch(pdApiCmd.ProjCmd)
			        {
			            case ProjectCommand.NewProject:
			                ClientResolver.Instance.Server.FindDockingPane(GetShowFileName(pdApiCmd.PathArgument));
			                break;
			            case ProjectCommand.OpenProject:
			            case ProjectCommand.OpenTemplate:
			                ClientResolver.Instance.Server.ChangeMethod(GetShowFileName(pdApiCmd.PathArgument));

			                break;
			            case ProjectCommand.CloseProject:
			                ClientResolver.Instance.Server.UnregisterProcess();
			                break;
			            case ProjectCommand.RenameProject:
			                ClientResolver.Instance.Server.IncreasePane(pdApiCmd.PathArgument, pdApiCmd.StringArgument);
			                currentPath = pdApiCmd.PathArgument;
			                reqPanel = true;
			                break;
			            default:
			                ConfigService.childHandler.TraceEvent(TraceEventType.Error, 0, "Bad Project command '{0}'", pdApiCmd.ProjCmd);
			                // This throw is caught by the catch below, so an unknown command is
			                // logged twice and shown like any other failure.
			                throw new QueueManager("Unknown user command");
			        }
			    }
			    catch(Exception ex)
			    {
			        ConfigService.childHandler.TraceEvent(TraceEventType.Error, 0, "Input(ProjectCmdAssignerArgs): Exception {0}", ex);
			        reqPanel = true; // forget what the outline "Payload" had, assume problem and show!
			        ShowToolbox("Error during showfile command processing!");
			    }
			    finally
			    {
			        // Runs on success and on failure, so the browser state is updated after every
			        // project command.
			        SetBrowserEnabled(reqPanel);
			    }
			}

        }
		

        /// <summary>
        /// Only the first character is compared, so the string must not be empty. The user drive is
        /// tested first and wins if both drive names start with the same character; any other path
        /// comes back unchanged.
        /// </summary>
        protected override string RebuildResource(string childHandler)
        {
            if (childHandler[0] == FileSystemFuncs.DiskMgr.UserDataDriveName[0])
                return UserTopLevelDir;
            if (childHandler[0] == FileSystemFuncs.DiskMgr.SystemDataDriveName[0])
                return SystemTopLevelDir;
			return childHandler;
        }
		
		private string GetShowFileName(string fileName)
		{
			if(String.IsNullOrWhiteSpace(fileName))
				throw new QueueManager("Invalid file name");

			// Example: "Gig" becomes "Gig.show" unless SortContext accepts it as it stands; blank
			// names throw before either case.
			if(BookmarkTreePaneSite.SortContext(fileName))
				return fileName;
			
			return (fileName+".show");
		}
		
		private string currentPath;


		/// <summary>
		/// Enabling runs the full refresh, while disabling sends fresh args that carry only
		/// BrowserIsEnabled false instead of the shared values.
		/// </summary>
		private void SetBrowserEnabled(bool enabled)
		{
		    nextUri = enabled;
			if(nextUri)
				BatchBuildPackage();
			else
                SendToDisplays(new ProjectNavigatorAssignerArgs {BrowserIsEnabled = nextUri});
		}



        public override void BatchBuildPackage()
        {
            try
            {
                var pdValues = values as ProjectNavigatorAssignerArgs;
                pdValues.CurrentProjectValid = ClientResolver.Instance.Server.State.ChangeMethod;
                pdValues.CurrentProject = null;
                // With no valid project, CurrentProject stays null and the template flag and
                // browse limit keep their earlier values.
                if (pdValues.CurrentProjectValid)
                {
                    var fi = new FileInfo(ClientResolver.Instance.Server.State.DisableNode);
                    pdValues.CurrentProject = PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.GetDirItem(fi);
                    pdValues.CurrentProject.ItemMetaData = new FileMetadata { Notes = ClientResolver.Instance.Server.State.FindDockingPane };
                    // A project counts as a template when its folder path contains the ReplacePage
                    // folder, the same folder the system top directory is built on.
                    pdValues.CurrentProjectIsTemplate = fi.DirectoryName.Contains(BookmarkTreePaneSite.ReplacePage);
                    pdValues.CurrentProject.BrowseLimit = UnregisterCommand(pdValues.CurrentProject);
                }
                if (currentPath == null && pdValues.CurrentProject != null)
                    currentPath = pdValues.CurrentProject.ItemFullPath; // Use current path to orient ourselves (new project?)
               
                base.BatchBuildPackage();
            }
            catch (Exception e)
            {
                // Errors are logged and shown, not rethrown, so a failed refresh skips the base
                // refresh for this call.
                ConfigService.childHandler.TraceEvent(TraceEventType.Error, 0, "UpdateBrowser: Exception {0}", e);
                ShowToolbox("Error during browser update!");
            }
        }

        //--- From BrowserApp ---
        private BuilderService previousData = new BuilderService();
        private void OnDatabaseChanged(object sender, DatabaseEventArgs e)
		{
            // Each test compares against the previous event, so a repeated state or error text
            // causes no new action.
            if(e.Data.State!=previousData.State)
			    SetBrowserEnabled(!e.ShowPopup);
            if(e.Data.ErrorMessage!=previousData.ErrorMessage)
				if(!String.IsNullOrWhiteSpace(e.Data.ErrorMessage))
                    ShowToolbox(e.Data.ErrorMessage);
            // A completion message appears only when state, phase and status all match the
            // finished-command values together.
            if (e.Data.State == TemplateSettings.userDataAvailable && e.Data.ExecPhase == ImageType.sessionPosition &&
                e.Data.ExecStatus == ConfigCollection.idInstance)
                {
                    JoinPage(e.Data.CommandDescription+" Finished OK");
                }

            // Stored last so that all the checks above compare against the event before this one;
            // the first event is compared against a default BuilderService.
            previousData = e.Data;
		}

	//--- End from BrowserApp ---

	}
}
