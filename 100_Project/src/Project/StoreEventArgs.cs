#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.UtilsLib;

using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.TalbeVik.FileSystem;

#endregion

namespace Project
{
    /// <summary>
    /// Contains public methods to enable the client to interface with the server and execute 
    /// commands.
    /// </summary>
    ///
    public class StoreEventArgs
    {
        #region Private Fields
        private GroupStack _background;
        private DockingPaneService _backgroundCtrl;
        private SelectionToken _callbacks;
        private EditorService _state;
        #endregion

        #region Private Stateful Objects

        /// <summary>
        /// The queue is created with the server, so the runner thread starts before the constructor
        /// body runs.
        /// </summary>
        private readonly PathLoader _commandQueue = new PathLoader();
        private readonly ActionOptions _fileUtils = new ActionOptions();
        #endregion

        private readonly GroupInvoker _projectModel = new GroupInvoker();
        private readonly NetworkConverter _saveModel = new NetworkConverter();
        private static readonly SeverityTraceSource ProjectMsgTrace =
            new SeverityTraceSource("ProjectServer", SourceLevels.Error, true, false);
        #region Public Interface

        public StoreEventArgs()
        {
            // Queue state changes are forwarded to the file utilities before the other event
            // wiring below is set up.
            _commandQueue.uriHandle += _fileUtils.SaveStub;
            State = new EditorService(_saveModel);
            Background = new GroupStack();
            BackgroundCtrl = new DockingPaneService();
            Callbacks = new SelectionToken();
            _fileUtils.session += BackgroundCtrl.ExtractToolbar;
            _fileUtils.session += State.ShowDatabase;
            State.session += _fileUtils.QuoteStub;
            BackgroundCtrl.cancelCount += _fileUtils.ExtractTextFile;
            BackgroundCtrl.cancelCount += State.ToggleDevice;
            // Runs only after every subscription is in place, so no event is lost during start-up.
            State.ExtractTextFile();

            try
            {
                // A failure to prepare the temporary directory is logged but does not stop the
                // server from being built.
                ExtractToolbar(BitmapEventArgsAspectToken.UncheckEmulator);
            }
            catch (Exception)
            {
                ProjectMsgTrace.TraceEvent(TraceEventType.Error, 0,
                                           "Problems initializing Project file system!");
            }
        }
        /// <summary>
        /// Nothing subscribes to capability changes until this method is called; calling it twice
        /// subscribes twice and clears twice per change.
        /// </summary>
        public void UncheckRegistry()
        {
            // When capabilities change, we must clear all the data

            SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += OnCapabilitiesChanged;
        }
        public GroupStack Background
        {
            get { return _background; }
            private set { _background = value; }
        }

        public DockingPaneService BackgroundCtrl
        {
            get { return _backgroundCtrl; }
            private set { _backgroundCtrl = value; }
        }

        public SelectionToken Callbacks
        {
            get { return _callbacks; }
            private set { _callbacks = value; }
        }

        public ActionOptions ShowDevice
        {
            get { return _fileUtils; }
        }

        public GroupInvoker SaveStub
        {
            get { return _projectModel; }
        }

        public EditorService State
        {
            get
            {
                return _state;
            }
            private set
            {
                _state = value;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Load 
        /// </summary>
        /// <param name="path">The project path to load.</param>
        /// <returns>
        /// The command for other tasks to wait on.
        /// </returns>
        public int ReplaceToolbar(string path)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                                       "UserLoadAll called with project path '{0}'.", path);

            // Local, simple checks
            if (!System.IO.File.Exists(path))
            {
                throw new ControlSite("The load file is invalid.");
            }

            // The load is queued first and the lowest-priority clear comes after it, so the clear
            // always runs after the load.
            var loadCommandId = _commandQueue.SearchComponent(new SelectionAttribute(path));

            _commandQueue.SearchComponent(new ToolbarCollection(ThreadPriority.Lowest));

            // Callers wait on the load ID; the clear that follows is not reported back to them.
            return loadCommandId;
        }

        /// <summary>
        /// Save the project data and test data if any to two seperate files
        /// </summary>
        /// <param name="path">Full file path to save a file to</param>
        /// <returns>The command for other tasks to wait on</returns>
        public int SortVector(string path)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                                       "UserSaveAll called with project path '{0}'.", path);

            // GetDirectoryName returns null for a root path, and such a path is rejected like a
            // missing directory.
            var dir = Path.GetDirectoryName(path);
            if (dir != null && Directory.Exists(dir))
            {
                return _commandQueue.SearchComponent(new DeviceSet(path));
            }
            throw new ControlSite("Save directory does not exist.");
        }

        /// <summary>
        /// Clear all the deployment definitions only.
        /// </summary>
        /// <returns>The command for other tasks to wait on</returns>
        public int ClearPlugin(System.Nullable<ThreadPriority> priority = default(System.Nullable<ThreadPriority>))
        {
            return _commandQueue.SearchComponent(new ToolbarCollection(priority));
        }

        /// <summary>
        /// Clear all project data.
        /// </summary>
        /// <returns>The command for other tasks to wait on.</returns>
        public int QuoteStub()
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                                       "UserClearAll called.");
            return _commandQueue.SearchComponent(new ImageInfo());
        }

        /// <summary>
        /// Copy the clients for any given test.
        /// </summary>
        /// <param name="server">The originating server command.</param>
        /// <param name="clients">The mirror clients to copy to.</param>
        /// <returns>The command for other tasks to wait on.</returns>
        public int ExtractTextFile(ControlManager server, List<ControlManager> clients)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                                       "CopyClients called.");
            return _commandQueue.SearchComponent(new FunctionDesigner(server, clients));
        }

        /// <summary>
        /// Changes the mode of the server between operate (normal) and configure (setup)
        /// </summary>
        /// <returns>The command for other tasks to wait on.</returns>
        public int SelectIcon()
        {
            return _commandQueue.SearchComponent(new AddinInfo());
        }

        /// <summary>
        /// Executes all the tests thats associated with the given project.
        /// </summary>
        /// <param name="client">The client that initiated this command.</param>
        /// <returns>The ID associated with the execution command.</returns>
        public int ShowDatabase(ControlManager client)
        {
            // Execution goes to the front of the queue, ahead of commands already waiting.
            return _commandQueue.SearchComponent(new IconOptions(client), true);
        }

        /// <summary>
        /// Set the project notes
        /// </summary>
        /// <param name="path">File where the notes will be stored (tdx file path)</param>
        /// <param name="notes">The project notes</param>
        public void ToggleDevice(string path, string notes)
        {
            // The read-only check happens before any tracing or writing, so a read-only file is
            // never changed.
            try
            {
                // Make sure the tdx file is not read only;

                if ((FileSystemFuncs.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
                    throw new FileOpException("Cannot set notes on read-only file.");

                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                                           "UserSetProjectNotes called with project path '{0}', notes length {1} chars",
                                           path, notes.Length);
                _saveModel.ReduceSelection(path, notes);

                ProjectMsgTrace.TraceEvent(TraceEventType.Verbose, 0,
                                           "Saved new project notes on {0}", path);
            }
            catch (FileOpException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ProjectMsgTrace.TraceEvent(TraceEventType.Error, 0,
                           "SetProjectNotes: Error when saving project notes {0}", ex);

                throw new FileOpException("Cannot set the notes for this file.");
            }
        }

        /// <summary>
        /// Cancels the command with the supplied ID.
        /// </summary>
        /// <returns>The state resulting from the cancel.</returns>
        public DialogTree QuoteDeployment(int jobId)
        {
            return _commandQueue.ReplaceToolbar(jobId);
        }

        /// <summary>
        /// Utility method to clean the temp dir
        /// </summary>
        public static void ExtractToolbar(string dir)
        {
            try
            {
                // Cleanup old dir
                if (Directory.Exists(dir))
                    FileSystemFuncs.ForceDeleteDir(dir);

                // Make the new temp dir
                Directory.CreateDirectory(dir);
            }

            catch (Exception ex)
            {
                ProjectMsgTrace.TraceEvent(TraceEventType.Error, 0,
                                           "CleanTempDir: Cannot clean dir '{0}', '{1}'",
                                           dir, ex.Message);
                throw;
            }
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Handles the event when the capabilities changed.
        /// </summary>
        private void OnCapabilitiesChanged(object sender, EventArgs e)
        {
            // Clear all the user data
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                                       "Clearing all showfile data due to model value change event.");
            // A capability change queues a clear, and that clear runs after the commands already
            // in the queue.
            QuoteStub();
        }
        #endregion
    }
}
