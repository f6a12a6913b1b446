/*
 * Connects console diagnostics and a set of work elements to the project server reached through
 * Singleton<PRIRORA.ProjectLib.Project>.Instance.Server. SelectionAttributeActivityQueue registers
 * the PROJECTS commands with the interpreter, and each handler reads its arguments, calls the
 * server and prints the outcome. It also listens to server feedback to report cancel requests and
 * finished commands. ActivatorScopeActivityQueue mirrors an LED value from an assigner into a
 * locked flag and asks the server to edit its partition when the LED turns on.
 * ConditionTableActivityQueue creates and deletes flag files under one lock, and the remaining
 * classes build, run or filter per-client work items.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.DisplayUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

#endregion

namespace Project
{
    /// <summary>
    /// Holds a lock-guarded flag that follows the LED status of an assigner; JoinCommand must run
    /// first, because it creates the assigner and attaches the handler that keeps the flag current.
    /// </summary>
    internal class ActivatorScopeActivityQueue
    {
        /// <summary>
        /// Stays null until JoinCommand runs.
        /// </summary>
        AutoEventAssignerControl _controlAssigner;
        readonly Server server;
        /// <summary>
        /// Both the getter and the private setter of ConnectEmulator take this lock, so the flag is
        /// read and written consistently between callers and the display handler.
        /// </summary>
        readonly object _sync = new object();
        bool _emulatorConnected;
        public ActivatorScopeActivityQueue (Server svr)
        {
            server = svr;
        }
        /// <summary>
        /// The setter is private, so only PositionContent changes the value.
        /// </summary>
        public bool ConnectEmulator {
            get {
                lock (_sync)
                    return _emulatorConnected;
            }
            private set {
                lock (_sync)
                    _emulatorConnected = value;
            }
        }
        /// <summary>
        /// Subscribes PositionContent before binding the assigner to the status-bar function at
        /// DeviceHeaderRight, so the handler is attached before the binding is made; a second call
        /// builds a new assigner and adds another subscription.
        /// </summary>
        public void JoinCommand ()
        {
            _controlAssigner = new AutoEventAssignerControl ("Automatic", AssignerRegularity .Firebird, 0, 0);
            _controlAssigner.DisplayChanged += PositionContent;
            Assigner.TheAssigner.AssignById (_controlAssigner, new NetworkFunctionId ("Console Config In Progress",
                AssignerRegularity.StatusBar, 0, 0, AssignerFunctionLocation.DeviceHeaderRight));
        }
        /// <summary>
        /// Events that are not LedValueEventArgs are ignored; On sets the flag and calls
        /// EditPartition, any other status clears it, and repeated On events call EditPartition
        /// each time.
        /// </summary>
        void PositionContent (object sender, ValueEventArgs e)
        {
            if (e is LedValueEventArgs ledEvent) {
                ConnectEmulator = ledEvent.LedStatus .Equals(LedStatus .On);
                if (ledEvent.LedStatus .Equals(LedStatus .On))
                    server .EditPartition ();
            }
        }
    }
    
    /// <summary>
    /// Diagnostics browser rooted at the user projects directory whose constructor registers the
    /// PROJECTS command level; each handler works on the server singleton and writes to the
    /// console.
    /// </summary>
    internal class SelectionAttributeActivityQueue : FileSystemDiags
    {
        const string _SHOW_GROUP = "PROJECTS";
        const string _HELP_TEXT = "Projects system";
        /// <summary>
        /// Starts false and is flipped only by the DIAG command; it gates finished-command output.
        /// </summary>
        bool _diagnosticMode;
        /// <summary>
        /// -1 until a CANCEL command stores an id; the feedback handler compares incoming command
        /// ids against it.
        /// </summary>
        int _commandCancellationId = -1;
        /// <summary>
        /// Used by LSM to attach metadata to each directory entry.
        /// </summary>
        readonly ProjectMetadataReader _projectPropsReader = new ProjectMetadataReader();
        public SelectionAttributeActivityQueue () : base (SystemFilePaths.UserProjectsDir, _SHOW_GROUP, _HELP_TEXT)
        {
            ProjectConvertPath ();
        }
        void ProjectConvertPath ()
        {
            // Commands are added to the level returned for the group name, using the same name and
            // help text that were passed to the base class.
            CmdLevel lvl = Singleton<Interp>.Instance.FindOrAddLevel (_SHOW_GROUP, _HELP_TEXT);
            lvl.AddCmd (new Cmd ("CLear", "Clear all Clients.", AddAspect));
            lvl.AddCmd (new Cmd ("CHeck", "Check for unsaved changes.", OpenFile));
            lvl.AddCmd (new Cmd ("Save", "Save all Clients.", InsertComponent,
                new MandatoryArgument ("save file", "Save file")));
            lvl.AddCmd (new Cmd ("Load", "Load all Clients.", SaveConnection,
                new MandatoryArgument ("load file", "Load file")));
            lvl.AddCmd (new Cmd ("BGnd", "Queue a background save.", JoinBitmap));
            lvl.AddCmd (new Cmd ("Info", "Get project system current info.", PublishView));
            lvl.AddCmd (new Cmd ("DIAG", "Toggle command diagnostic feedback.", AllocateImage));
            lvl.AddCmd (new Cmd ("ClientCopy", "Copy data from one client to another.", CloneView,
                new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
            lvl.AddCmd (new Cmd ("CANCEL", "Try to cancel a command in the queue.", SelectQueue,
                new MandatoryArgument ("cmd id", "Command ID to cancel")));
            lvl.AddCmd (new Cmd("LSM", "List show files and directories, with any found metadata.", ToggleWindow));
            lvl.AddCmd (new Cmd("SafeShutdown", "Test the server safe shutdown commands.", ClearView));
            lvl.AddCmd (new Cmd("BackgroundInt", "Set the current interval in seconds between background save attempts.", InsertTextFile,
                new OptionalArgument("interval", "Save interval in seconds, or blank to show current value")));
            // ViewXml is registered only when the process reports development mode.
            if (ProcessUtil.IsInDevelopmentMode) {
                lvl.AddCmd (new Cmd("ViewXml", "<showfile.show> Extract and view showfile XML data.", ClearStore));
            }
            // The state-change handler is attached once, at construction, for the lifetime of this
            // object.
            Singleton<PRIRORA.ProjectLib.Project>.Instance .Server .Feedback .CommandExecutionStatechanged += OnCommandExecutionStatechanged;
        }

        /// <summary>
        /// The final background check and save runs before StartSafeShutdown is called with a null
        /// argument, so pending data is saved before shutdown begins.
        /// </summary>
        void ClearView ()
        {
           Console .WriteLine ("Starting test of safe shutdown commands...");
           Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
           Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.StartSafeShutdown (null);
        }

        void ClearStore ()
        {
            // The whole rest of the command line is used as the file name and is resolved against
            // the current browse position.
            string arg = Singleton<Interp>.Instance .RestOfLine ();
            string fullname = Path.Combine (m_browsePath .CurPos .FullName, arg);
            Console .WriteLine ("Decompressing and extracting files from \"{0}\"", fullname);
            ShowfileXmlExtractor extractor = new ShowfileXmlExtractor ();
            extractor .Extract (fullname);
        }

        /// <summary>
        /// Both clients are resolved by name through Clients.AddAspect; if either lookup returns
        /// null the copy is skipped, otherwise ReplaceAddin copies from source to destination.
        /// </summary>
        void CloneView (UserArgumentValues uav)
        {
            string src = "";
            string dest = "";
            uav.GetValueForArgument ("source", out src);
            uav.GetValueForArgument ("dest", out dest);
            Console .WriteLine ("Copy {0} to {1}", src, dest);
            ProxyClient srcClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.AddAspect (src);
            ProxyClient destClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.AddAspect (dest);
            if (srcClient == null || destClient == null) {
                Console.WriteLine ("Bad clients for copy");
                return;
            }
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.ReplaceAddin (srcClient, destClient);
        }

        void AllocateImage ()
        {
            _diagnosticMode = !_diagnosticMode;
            Console .WriteLine ("Diagnostic feedback = " + _diagnosticMode);
        }

        void SelectQueue (UserArgumentValues uav)
        {
            // The id is kept in a field so later state changes for that command are printed by
            // OnCommandExecutionStatechanged.
            uav .GetInt32ValueForArgument ("cmd id", out _commandCancellationId);
            CancelRequestState state = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelQueuedCommand(_commandCancellationId);
            Console .WriteLine ("CancelCmd: cancel request result is {0}", state);
        }

        /// <summary>
        /// The cancel-request line is printed whatever the diagnostic mode; the finished-command
        /// summary and each result element are printed only while diagnostic mode is on.
        /// </summary>
        void OnCommandExecutionStatechanged (object sender, ServerCommandDataEventArgs e)
        {
            if (e.Data.Id == _commandCancellationId) {
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State);
            }
            if (!_diagnosticMode)
                return;
            // Only the CommandFinished state produces output here; other states are ignored even
            // in diagnostic mode.
            if (e.Data.State == CommandState.CommandFinished)
            {
                Console .WriteLine ("** Command Finished: {0} **", e .Data .CommandDescription);
                foreach (WorkElementData data in e.Data.Result)
                {
                    Console.WriteLine("Finished command data: {0}", data);
                }
            }
        }

        void AddAspect ()
        {
            // The string is passed to the server as the label for where the clear request came
            // from.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll("Local Server Code");
        }

        void PublishView()
        {
          // ProjectPathValid false appends "(File does not exist)"; true appends an empty string.
          Console.WriteLine("Current project path is {0} {1}", 
              Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath,
              Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)");
          Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients .ExtractControl ();
        }

        void OpenFile ()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        void InsertComponent (UserArgumentValues uav)
        {
            string showfileName = "";
            uav .GetValueForArgument ("save file", out showfileName);
            // Path.Combine returns the second argument unchanged when it is rooted, so an absolute
            // name is not placed under the user projects directory.
            showfileName = Path .Combine (SystemFilePaths.UserProjectsDir, showfileName);
            Console .WriteLine ("About to save to {0}", showfileName);
            Singleton <PRIRORA.ProjectLib.Project> .Instance.Server .UserSaveAll (showfileName, "TERMINAL DIAGNOSTIC");
        }

        /// <summary>
        /// Blocks the console thread until the background save sets CompletionResetEvent; WaitOne
        /// has no timeout, and progress meanwhile arrives through ExtractControl.
        /// </summary>
        void JoinBitmap ()
        {
            // set up for progress notification
            ProgressFeedbackData feedbackData = new ProgressFeedbackData ();
            feedbackData .Handler = ExtractControl;
            // start the save in the background
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, feedbackData , true);
            // and wait for it to finish
            Console.WriteLine("Waiting for command...");
            feedbackData .CompletionResetEvent.WaitOne ();
            Console.WriteLine("Background save finished!");
        }

    void SaveConnection (UserArgumentValues uav)
    {
      string fileName = "";
      uav .GetValueForArgument ("load file", out fileName);
      // As with Save, a rooted file name is used as given instead of under the user projects
      // directory.
      fileName = Path .Combine (SystemFilePaths .UserProjectsDir, fileName);
      Console .WriteLine ("About to load from {0}", fileName);
      Singleton <PRIRORA.ProjectLib.Project> .Instance.Server .UserLoadAll (fileName, "TERMINAL DIAGNOSTIC");
    }

    void ToggleWindow ()
    {
      // Lists the entries at the current browse position; the null second argument is passed
      // straight to GetDirContents.
      List<DirItem> dirContents =
        FileSystemFuncs .GetDirContents (m_browsePath, null);
      Console .WriteLine ("In directory: {0}", m_browsePath .CurPos);
      foreach (DirItem dir in dirContents)
      {
        // directories will be read as well, but they won't have any content 
        // so no need to call FileSystemFuncs to find out if they are or not
        dir .ItemMetaData = _projectPropsReader.GetMetadata(dir);
        // Files print modification time, template flag, product, model, sample rate and versions;
        // directories print only name and template flag.
        if (!dir.IsDirectoryType)
        {
          Console.WriteLine ("File:{0}: Mod time:{1} Template:{2}", dir .ItemName, dir .ItemMetaData .ModTime, dir.ItemMetaData.IsSystemTemplateItem);
          Console.WriteLine ("Info:{0}, {1}, {2}", dir.ItemMetaData .Product, dir.ItemMetaData.ModelStr, dir.ItemMetaData.SampleRateStr);
          Console.WriteLine ("Vers:File:{0}, System:{1}", dir.ItemMetaData.DataVersionInfo, dir.ItemMetaData.SystemVersionInfo);
        }
        else
          Console.WriteLine ("Dir:{0}: Template:{1}", dir.ItemName, dir.ItemMetaData.IsSystemTemplateItem);
        Console.WriteLine ();
      }
    }

        void InsertTextFile(UserArgumentValues uav)
        {
            double interval = 0;
            // When no value is given or it does not parse, nothing is changed and only the current
            // interval is shown.
            if (uav.GetDoubleValueForArgument("interval", out interval))
            {
                // Accepts 10 to 360 inclusive: 5 or 400 is rejected with a message, while 10 and
                // 360 are applied.
                if ((interval>=10)&&(interval<=360))
                {
                    Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.SetBackgroundSaveInterval(interval);
                }
                else
                {
                    Console.WriteLine("Interval must be between 10 and 360 seconds");
                }
            }
            // Always printed afterwards, so a rejected value shows the interval unchanged.
            Console.WriteLine("Current save interval set to: {0}s", Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundCtrl.CurrentBgndSaveIntervalSeconds);
        }


        /// <summary>
        /// Only IntValueEventArgs produce output; other progress events are ignored.
        /// </summary>
        void ExtractControl (object sender, EventArgs e)
        {
            if (e is IntValueEventArgs ie) {
                Console .WriteLine ("Progress is {0}", ie.IntValue);
            }
        }
    }
    
    /// <summary>
    /// Creates and deletes empty flag files, serialising both operations on one lock and tracing
    /// failures instead of throwing them.
    /// </summary>
    internal class ConditionTableActivityQueue
    {
        /// <summary>
        /// Buffer size, in bytes (4096), passed to both FileStream constructors.
        /// </summary>
        const int ReadwriteBlockSize = 0x1000;

        readonly object _sync = new object();

        /// <summary>
        /// Shared by all instances; Warning level lets the Error events logged here through.
        /// </summary>
        static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("FlagFile", System.Diagnostics.SourceLevels.Warning);
        
        /// <summary>
        /// Opens or creates the file without sharing and flushes it to disk; existing content is
        /// neither truncated nor written, so the file's presence is what counts.
        /// </summary>
        public void FreeCondition (string path)
        {
      try
      {
        // avoid any risk of two flag-files being written to at the same time
        lock (_sync)
        {
          using (FileStream fs = new FileStream (path, FileMode.OpenOrCreate, 
                                 FileAccess.ReadWrite, FileShare.None, 
                                 ReadwriteBlockSize, FileOptions.None))
          {
            fs.Flush (true);
          }
        }
      }
      catch (Exception e)
      {
        _trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0,
                           "SetFlagfile {0} exception {1}", path, e);
      }
    }
        
        /// <summary>
        /// Deletes the flag file if it exists by opening it with DeleteOnClose; a missing file
        /// returns quietly, and any exception is traced without the path and swallowed.
        /// </summary>
        public void ConnectEmulator (string path)
        {
      try
      {
        lock (_sync)
        {
          if (!File.Exists (path))
            return;
          using (FileStream fs = new FileStream (path, FileMode.Open, 
                                 FileAccess.Read, FileShare.None,
                                 ReadwriteBlockSize, FileOptions .DeleteOnClose))
          {
            // this block just makes sure the file gets closed again
            // the file deletion is done by the filestream object
          }
        }
      }
      catch (Exception e)
      {
        _trace.TraceEvent (System.Diagnostics.TraceEventType.Error, 0,
                           "DeleteFlagfile exception {0}", e);
      }
    }
  }
    
    
    /// <summary>
    /// Work element that recursively deletes the temp directory named after the editor client's tag
    /// under the project temp directory; it does nothing when that directory is absent.
    /// </summary>
    internal class EmulatorInfoActivityQueue : WorkElement
    {
        readonly ProxyClient _editorProxy;
        public EmulatorInfoActivityQueue (WorkElement parent, string tagName, ProxyClient editorProxy) : base (parent, tagName)
        {
            _editorProxy = editorProxy;
        }

        protected override void DoTheWork ()
        {
            string clientTempDir = Path.Combine (SystemFilePaths .ProjectTempDir, _editorProxy .Details .TagName);
            if (Directory .Exists (clientTempDir)) {
                Directory .Delete (clientTempDir, true);
            }
        }
    }
    
    /// <summary>
    /// Clear-all work element that waits for async tasks and clears both client and file-system
    /// data, limited to clients that are ready when it runs.
    /// </summary>
    internal class ProjectListActivityQueue : ClearClientsWorkElement
    {
        readonly List<ProxyClient> _commsClients;

        public ProjectListActivityQueue (int id, string tagName, List<ProxyClient> comms) : base (id, tagName, ClearWaitBehaviour .WaitForAsyncTasks, ClearDataBehaviour .ClearClientAndFsData)
        {
            _commsClients = comms;
        }

        protected override void DoTheWork ()
        {
            // The filter runs when the work runs rather than at construction, so readiness is
            // checked at that moment; for example, of three clients with one not CommsReady, two
            // are added.
            List<ProxyClient> readyClients = _commsClients
                                          .Where (c => c .CommsReady && c .Details .AssignedToData ())
                                             .ToList ();
            // When no client qualifies, the base clear work is skipped entirely.
            if (readyClients .Count > 0) {
                AddClients (readyClients);
                base .DoTheWork ();
            }
        }
    }
    
    internal class WindowAttributeActivityQueue : DriveTypeActivityQueue {
        readonly ClearWaitBehaviour _clearBehaviour;

        public WindowAttributeActivityQueue (WorkElement parent, string tag, ProxyClient client, ClearWaitBehaviour clearBehaviour) : base (parent, tag, client)
        {
            _clearBehaviour = clearBehaviour;
        }

        /// <summary>
        /// Children run one after another in the order ShowStore builds them, and each child's user
        /// description is added to the feedback data after it runs.
        /// </summary>
        protected override void DoTheWork ()
        {
            foreach (WorkElement childItem in ShowStore ()) {
                childItem .Run ();
                FeedbackData .Add (new WorkElementStringData {StringData = childItem .Info .UserDescription});
            }
        }

        /// <summary>
        /// Builds the clear sequence: a start callback, a switch to interactive command mode, an
        /// interactive GC mode request only in interactive mode, then one clear per item, a total
        /// callback, the interactive-only extra items and low-latency GC request, and finally a
        /// return to playback command mode.
        /// </summary>
        IEnumerable<WorkElement> ShowStore ()
        {
            List<WorkElement> newChildWorkItems = new List<WorkElement> ();
            // Interactive mode means the clear behaviour is WaitForAsyncTasks; it picks the
            // Success callback types, while any other behaviour picks the Failure ones.
            bool interactiveMode = _clearBehaviour == ClearWaitBehaviour .WaitForAsyncTasks;
            CallbackOpType opType = interactiveMode ? CallbackOpType .InteractiveClearAllClientDataSuccess : CallbackOpType .InteractiveClearAllClientDataFailure;
            newChildWorkItems .Add (new FormAttributeActivityQueue (this, opType, Proxy .Details));
            newChildWorkItems .Add (new ClientWorkElement (this, Proxy, new CommandModeWorkRequest (Proxy.Details.TagName, CommandMode .Interactive)));
            if (interactiveMode) {
                newChildWorkItems .Add (new ClientWorkElement (this, Proxy, new SetInteractiveGcModeWorkRequest (Proxy.Details.TagName)));
            }
            List<ProjectItemStatusData> items = NavigateConfig ();
            // Reverse works in place, so the clear requests and the later UncheckProject call both
            // see the items in reversed order; with items A, B, C, C is cleared first.
            items .Reverse ();
            newChildWorkItems .AddRange (EnableBitmap (items));
            opType = interactiveMode ? CallbackOpType .InteractiveClearAllClientDataTotalSuccess : CallbackOpType .InteractiveClearAllClientDataTotalFailure;
            newChildWorkItems .Add (new FormAttributeActivityQueue (this, opType, Proxy .Details));
            if (interactiveMode) {
                newChildWorkItems .AddRange (UncheckProject (items));
                newChildWorkItems .Add (new ClientWorkElement (this, Proxy, new SetLowLatencyGcModeWorkRequest (Proxy.Details.TagName)));
            }
            newChildWorkItems .Add (new ClientWorkElement (this, Proxy, new CommandModeWorkRequest ((Proxy.Details.TagName), CommandMode .Playback)));
            return newChildWorkItems;
        }

        IEnumerable<ClientWorkElement> EnableBitmap (IEnumerable<ProjectItemStatusData> datas)
        {
            // ToList builds the work elements once, so enumerating the result again does not
            // create new ones.
            return datas .Select (ViewActivity) .ToList ();
        }

        ClientWorkElement ViewActivity (ProjectItemStatusData data)
        {
            return new ClientWorkElement (this, Proxy, new ClearWorkRequest (data .ItemName, Proxy.Details.TagName));
        }
    }
    
    
    /// <summary>
    /// Filters binary project items for one client, with subclasses deciding through FindItem which
    /// items match a target name.
    /// </summary>
    internal abstract class EditorScopeActivityQueue
    {
        ProxyClientDetails _proxyClientDetails;

        protected ProxyClientDetails ProxyDetails {
            get => _proxyClientDetails;
            set => _proxyClientDetails = value;
        }

        /// <summary>
        /// Returns matching items first; for a PresetGroup it appends items whose names start with
        /// the group name, excluding the exact name, in natural case-sensitive order, so for group
        /// "P" the items "P10" and "P2" come out as P2 then P10.
        /// </summary>
        public IEnumerable<BinaryProjectItemData> BuildAssistant (IEnumerable<BinaryProjectItemData> datas, ProjectItemStatusData data)
        {
            List<BinaryProjectItemData> newItems = datas .Where (FindStore) .ToList ();
            if (data.ItemType == ProjectItemType.PresetGroup) {
                List<BinaryProjectItemData> dataItems = datas .Where (p => p.ItemName .StartsWith (data.ItemName) && p.ItemName != data.ItemName) .ToList ();
                dataItems = dataItems .OrderBy (t => t .ItemName, NaturalSortComparer .AscendingCaseSensitive) .ToList ();
                newItems.AddRange (dataItems);

            }
            return newItems;

            // Local function that binds the target item name so it can be passed to Where as a
            // predicate.
            bool FindStore (BinaryProjectItemData p) => FindItem (p, data .ItemName);
            }

            protected abstract bool FindItem (BinaryProjectItemData data, string targItemName);
    }

    internal class BookmarkServiceActivityQueue : EditorScopeActivityQueue
    {
        internal BookmarkServiceActivityQueue (ProxyClientDetails details)
        {
            ProxyDetails = details;
        }

        /// <summary>
        /// Matches only when both the item name and the client tag equal the target name and this
        /// client's tag.
        /// </summary>
        protected override bool FindItem(BinaryProjectItemData data, string targItemName)
        {
            return data .ItemName == targItemName && data .ClientTagName == ProxyDetails .TagName;
        }
    }

    internal class ProjectSiteActivityQueue : EditorScopeActivityQueue
    {
        internal ProjectSiteActivityQueue (ProxyClientDetails details)
        {
            ProxyDetails = details;
        }

        /// <summary>
        /// A null tag never matches; otherwise the name must be equal and the tag only has to
        /// contain the client type's string form, so one tag can match several clients.
        /// </summary>
        protected override bool FindItem (BinaryProjectItemData data, string targItemName)
        {
            if (data.ClientTagName is object) {
                return Equals (data.ItemName, targItemName) && data.ClientTagName.Contains (ProxyDetails.Type.ToString());
            } else {
                return false;
            }
        }
    }
}
