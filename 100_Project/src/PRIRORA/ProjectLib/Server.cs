/*
 * Fronts the project subsystem. The constructor builds the client manager, state, background data
 * and control, callbacks and actions, wires their events together around one CommandFeedback hub,
 * prepares the temp directory and opens the project service over the bindings from ServiceBinding.
 * Most public operations (load, save, clear, copy, unsaved check, safe shutdown, restore,
 * console-config wait) only wrap a command object and queue it on the single CommandQueue,
 * returning the queue's int result instead of doing the work themselves. Callers choose between
 * the back of the queue and the front (preemptive), and some may attach ProgressFeedbackData,
 * which is registered by command JobId before queuing. Project notes and cancellation are handled
 * directly rather than through new commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.NetworkServiceManagerLib;

namespace PRIRORA.ProjectLib
{
    public class Server
    {
        #region constuctor        

        /// <summary>
        /// Field initializers have already created m_networkSiteCtrl, cmdFeedback and nh by the
        /// time this body runs, which is why the queue's status event can be wired first and
        /// ProjectState can receive nh.
        /// </summary>
        public Server()
        {
            // Queue status changes reach cmdFeedback. The lines below attach BackgroundCtrl and
            // State to cmdFeedback's own execution-state event, so those modules hear about
            // commands through cmdFeedback rather than from the queue directly.
            m_networkSiteCtrl.CommandStatusChanged += new EventHandler<ServerCommandDataEventArgs>(cmdFeedback.OnCommandStatusChange);

            // Create internal modules
            Clients = new ProxyClientsManager();
            State = new ProjectState(nh);
            Background = new BackgroundData();
            BackgroundCtrl = new BackgroundControl();
            Callbacks = new ProjectCallbacks();

            // Handlers run in the order they are attached, so BackgroundCtrl sees each
            // execution-state change before State does.
            cmdFeedback.CommandExecutionStatechanged += new EventHandler<ServerCommandDataEventArgs>(BackgroundCtrl.OnCommandExecutionStateChanged);
            cmdFeedback.CommandExecutionStatechanged += new EventHandler<ServerCommandDataEventArgs>(State.OnCommandEvent);
            // Save status flows the other way: BackgroundCtrl reports saves to cmdFeedback and
            // State, and reports save progress to cmdFeedback.
            BackgroundCtrl.SavedStatusChanged += new EventHandler<SaveStatusEventArgs>(cmdFeedback.OnSavedStatusChange);
            BackgroundCtrl.SavedStatusChanged += new EventHandler<SaveStatusEventArgs>(State.OnSavedStatusChange);
            BackgroundCtrl.BgndSaveProgressChanged += new EventHandler<ProgressEventArgs>(cmdFeedback.OnBgndSaveProgressChanged);

            // ClientActions and ConfigMonitor receive this server only after every module property
            // above has been assigned.
            Actions = new ClientActions(this);
            m_stateMonitor = new ConfigMonitor(this);

            // Must follow the Background assignment, because InitializeFileSystem calls
            // Background.CopyLatestBackgroundToTemp. Any failure there is traced and swallowed, so
            // construction continues.
            InitializeFileSystem();

            // Clients must already exist, because the service is built on it.
            TheService = new ProjectService(Clients);

            // The service is offered over both bindings from ServiceBinding.GetBinding, TCP first
            // and named pipe second. The host object is kept only in this local.
            var tempV = new SplitSingletonManagedService<IProjectService>(TheService, ServiceBinding.GetBinding(), null);
            tempV.OpenService();
        }        

        #endregion constructor

        #region private fields

        /// <summary>
        /// Shared by all instances and by the static CleanTempDir. At the Information level, the
        /// Verbose trace in UserSetProjectNotes is not emitted.
        /// </summary>
        static private readonly SeverityTraceSource m_compTrc = new SeverityTraceSource("ProjectServer", SourceLevels.Information);

        private BackgroundData m_bgnd;
        private BackgroundControl m_bgndControl;

        private ProjectCallbacks m_callbacks;
        /// <summary>
        /// Holds at most one load argument. AddLoadArgument overwrites it and ClearLoadArgument
        /// resets it to null.
        /// </summary>
        private string m_loadArgument;
        
        private ClientActions m_actions;

        private ProxyClientsManager m_clients;

        private readonly ConfigMonitor m_stateMonitor;

        private ProjectState m_state;
        private readonly CommandQueue m_networkSiteCtrl = new CommandQueue();
        private readonly CommandFeedback cmdFeedback = new CommandFeedback();
        readonly private NotesHelper nh = new NotesHelper();

        /// <summary>
        /// Every model listed maps to 2 remote client slots. MaxRemoteClientIndex takes the largest
        /// value, and MaxRemoteClientSlots falls back to 1 for a model not listed.
        /// </summary>
        static private readonly Dictionary<Model, int> m_clientsPerProductModel = new Dictionary<Model, int>
        {
                {(Model)11, 2},
                {(Model)20, 2},
                {(Model)4, 2},
                {(Model)21, 2},
                {(Model)1, 2},
                {(Model)13, 2},
                {(Model)22, 2},
                {(Model)24, 2},
                {(Model)2, 2},
                {(Model)3, 2},
                {(Model)12, 2},
                {(Model)23, 2},
                {(Model)25, 2},
                {(Model)5, 2},
                {(Model)15, 2},
                {(Model)6, 2},
                {(Model)14, 2},
                {(Model)7, 2},
                {(Model)16, 2},
                {(Model)8, 2},
                {(Model)17, 2},
                {(Model)9, 2},
                {(Model)18, 2},
                {(Model)10, 2},
                {(Model)19, 2}
        };

        #endregion private fields

        #region Public Enum

        static public int MaxLocalClientIndex => 1;

        /// <summary>
        /// Computed from the table on each read; with every value at 2 it yields 2.
        /// </summary>
        static public int MaxRemoteClientIndex => m_clientsPerProductModel.Values.Max();
        public int MaxRemoteClientSlots()
        {
            // The model is read at call time, so the result follows whatever model is current
            // then.
            var model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if (m_clientsPerProductModel.ContainsKey(model))
                return m_clientsPerProductModel[model];
            // For an unlisted model the error is traced and one slot is returned instead of
            // throwing.
            m_compTrc.TraceEvent(TraceEventType.Error, 0, "MaxRemoteClientSlots, invalid model {0}", model);
            return 1;
        }

        #endregion Public Enum   

        #region public properties

        internal ProjectService TheService
        {
            get;
            private set;
        }

        public BackgroundData Background
        {
            get
            {
                return m_bgnd;
            }
            private set
            {
                m_bgnd = value;
            }
        }

        public BackgroundControl BackgroundCtrl
        {
            get
            {
                return m_bgndControl;
            }
            private set
            {
                m_bgndControl = value;
            }
        }

        public ProjectCallbacks Callbacks
        {
            get
            {
                return m_callbacks;
            }
            private set
            {
                m_callbacks = value;
            }
        }

        public ClientActions Actions
        {
            get
            {
                return m_actions;
            }
            private set
            {
                m_actions = value;
            }
        }

        public CommandFeedback Feedback
        {
            get
            {
                return cmdFeedback;
            }
        }

        internal ProxyClientsManager Clients
        {
            get
            {
                return m_clients;
            }
            private set
            {
                m_clients = value;
            }
        }

        internal ConfigMonitor ConfigMonitor
        {
            get
            {
                return m_stateMonitor;
            }
        }

        public ProjectState State
        {
            get
            {
                return m_state;
            }
            private set
            {
                m_state = value;
            }
        }

        /// <summary>
        /// Reads straight through to Clients.RestoreInfo.DisposeGroup on every call; nothing is
        /// cached here.
        /// </summary>
        public bool ActiveRestoreInProgress => Clients.RestoreInfo.DisposeGroup;

        #endregion public properties

        #region Load method

        public void AddLoadArgument(string loadArgument)
        {
            m_loadArgument = loadArgument;
        }

        public bool HasLoadArgument(string loadArgument)
        {
            // A null stored value gives false for any input, including null. Otherwise
            // string.Equals(string) compares ordinally and case-sensitively, so "A.zip" does not
            // match "a.zip".
            return m_loadArgument != null && m_loadArgument.Equals(loadArgument);
        }

        public void ClearLoadArgument()
        {
            m_loadArgument = null;
        }

        #endregion Load method

        #region public NewSaveAllXXXXXXX

        /// <summary>
        /// Only checks, synchronously, that the archive exists before queuing. The load itself runs
        /// later on the queue, behind commands already waiting.
        /// </summary>
        public int UserLoadAll(string archivePath, string originInfoStr)
        {
            m_compTrc.TraceEvent(TraceEventType.Information, 0,
                          "UserLoadAll called with path \"" + archivePath + "\" origin:\"" + originInfoStr + "\".");

            if (!File.Exists(archivePath))
            {
                // Thrown to the caller; nothing is queued in that case.
                throw new ProjectCommandException("The load file is invalid.");
            }

            var loadAllClientsFromZipFileCmd = new LoadAllClientsCommand(archivePath);

            return m_networkSiteCtrl.QueueCommand(loadAllClientsFromZipFileCmd, preemptive: false);
        }

        public int UserSaveAll(string archivePath, string originInfoStr)
        {
            m_compTrc.TraceEvent(TraceEventType.Information, 0,
                          "UserSaveAll called with path:\"" + archivePath + "\" origin:\"" + originInfoStr + "\".");

            // GetDirectoryName gives null for a root path and an empty string for a bare file
            // name. For example, "show.zip" yields "", Directory.Exists("") is false, and the save
            // is rejected, so callers must pass a path whose directory part exists.
            var directory = Path.GetDirectoryName(archivePath);

            if (directory == null || Directory.Exists(directory) == false)
            {
                throw new ProjectCommandException("Save directory does not exist.");
            }

            SaveAllClientsZipCommand saveAllClientsCommand = new SaveAllClientsZipCommand(archivePath);

            return m_networkSiteCtrl.QueueCommand(saveAllClientsCommand, preemptive: false);
        }

        /// <summary>
        /// The priority is handed to the command, and null leaves the choice to it.
        /// addToFrontOfQueue becomes the queue's preemptive flag.
        /// </summary>
        public int BackgroundSaveAll(ThreadPriority? priority = null, ProgressFeedbackData feedbackData = null, bool addToFrontOfQueue = false)
        {
            SaveAllClientsBgndCommand cmd = new SaveAllClientsBgndCommand(priority);
            // Registered before queuing, so the handler is in place by the time the queue can run
            // the command.
            RegisterFeedbackHandler(cmd, feedbackData);
            return m_networkSiteCtrl.QueueCommand(cmd, addToFrontOfQueue);
        }

        /// <summary>
        /// Ordinary user clear: it goes to the back of the queue with no progress feedback, unlike
        /// SystemClearAll.
        /// </summary>
        public int UserClearAll(string originInfoStr = "Local Server Code")
        {
            m_compTrc.TraceEvent(TraceEventType.Information, 0, "UserClearAll called. origin=\"{0}\"", originInfoStr);
            ClearAllClientsCommand clearAllClientsCmd = new ClearAllClientsCommand();
            return m_networkSiteCtrl.QueueCommand(clearAllClientsCmd, preemptive: false);
        }

        /// <summary>
        /// Both clients are passed on as given, with no null check here; the console ClientCopy
        /// command checks them beforehand.
        /// </summary>
        internal int CopyClients(ProxyClient clientToCopyFrom, ProxyClient clientToCopyTo)
        {
            m_compTrc.TraceEvent(TraceEventType.Information, 0,
                          "CopyClients called.");
            
            return m_networkSiteCtrl.QueueCommand(new CopyClientCommand(clientToCopyFrom, clientToCopyTo), false);
        }

        public int CheckForUnsaved()
        {
            return m_networkSiteCtrl.QueueCommand(new CheckClientsUnsavedCommand(), preemptive: false);
        }

        #endregion public NewSaveAllXXXXXXX

        #region SystemOnlyXXX - not for api users

        public int StartSafeShutdown(ProgressFeedbackData feedbackData = null)
        {
            SafeShutdownAllClientsCommand safeShutdownAllClientsCommand = new SafeShutdownAllClientsCommand();
            RegisterFeedbackHandler(safeShutdownAllClientsCommand, feedbackData);

            // We need to jump to the front of the command queue
            return m_networkSiteCtrl.QueueCommand(safeShutdownAllClientsCommand, preemptive: true);
        }

        internal int RestoreClient(ProxyClient emulator)
        {
            // Restore must be called with high priority
            return m_networkSiteCtrl.QueueCommand(new RestoreClientCommand(emulator), preemptive: true);
        }

        #endregion SystemOnlyXXX - not for api users

        #region Project Notes
        /// <summary>
        /// Runs synchronously rather than through the queue. It rejects read-only files, then
        /// writes the notes into the archive through the same NotesHelper that ProjectState was
        /// given.
        /// </summary>
        public void UserSetProjectNotes(string projectFilePath, string newNotes, string originInfoStr)
        {
            try
            {
                var attribs = FileSystemFuncs.GetAttributes(projectFilePath);

                if (attribs.HasFlag(FileAttributes.ReadOnly))
                {
                    throw new FileOpException("Cannot set notes on read-only file.");
                }

                // newNotes.Length is read here, so null notes throw inside the try and surface as
                // the generic FileOpException below.
                m_compTrc.TraceEvent(TraceEventType.Information, 0,
                              "UserSetProjectNotes called with path \"{0}\", notes length {1} chars, origin:\"{2}\"",
                              projectFilePath, newNotes.Length, originInfoStr);

                nh.SetNotesOnArchive(projectFilePath, newNotes);

                m_compTrc.TraceEvent(TraceEventType.Verbose, 0, "Saved new project notes on {0}", projectFilePath);
            }
            catch (FileOpException)
            {
                // A FileOpException, including the read-only one above, passes through unchanged
                // so its message is kept.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is traced with full detail and replaced by a generic
                // FileOpException, so callers see one exception type.
                m_compTrc.TraceEvent(TraceEventType.Error, 0, "SetProjectNotes: Error when saving project notes {0}", ex);
                throw new FileOpException("Cannot set the notes for this file.");
            }

        }
        #endregion Project Notes

        #region Command Cancelling
        public CancelRequestState CancelQueuedCommand(int commandId)
        {
            // Returns whatever state TryCancelCommand reports; the queue decides whether the
            // command can still be cancelled.
            return m_networkSiteCtrl.TryCancelCommand(commandId);
        }
        #endregion Command Cancelling

        #region Private methods

        /// <summary>
        /// Runs once from the constructor. The temp dir is emptied first, then the latest
        /// background is copied into it. If cleaning throws, the copy is skipped, and either
        /// failure is only traced.
        /// </summary>
        private void InitializeFileSystem()
        {
            try
            {
                CleanTempDir(SystemFilePaths.ProjectTempDir);
                Background.CopyLatestBackgroundToTemp();

            }
            catch (Exception)
            {
                m_compTrc.TraceEvent(TraceEventType.Error, 0, "Problems initializing Project file system!");
            }
        }

        /// <summary>
        /// Leaves tempDirPath as an existing empty directory by force-deleting any old one and
        /// recreating it. Errors are traced and rethrown, so the caller's catch decides how to
        /// handle them.
        /// </summary>
        public static void CleanTempDir(string tempDirPath)
        {
            try
            {
                if (Directory.Exists(tempDirPath))
                {
                    FileSystemFuncs.ForceDeleteDir(tempDirPath);
                }
                // Also covers the case where the directory did not exist to begin with.
                Directory.CreateDirectory(tempDirPath);
            }
            catch (Exception ex)
            {
                m_compTrc.TraceEvent(TraceEventType.Error, 0, "CleanTempDir: Cannot clean dir '{0}', '{1}'", tempDirPath, ex.Message);
                throw;
            }
        }
        #endregion Private methods

        #region SYSTEM CODE

        /// <summary>
        /// A system clear jumps to the front of the queue and can report progress, unlike
        /// UserClearAll.
        /// </summary>
        public int SystemClearAll(ProgressFeedbackData feedbackData = null)
        {
            m_compTrc.TraceEvent(TraceEventType.Information, 0,
                                 "SystemClearAll called.");

            ClearAllClientsCommand clearAllClientsCmd = new ClearAllClientsCommand();
            RegisterFeedbackHandler(clearAllClientsCmd, feedbackData);

            return m_networkSiteCtrl.QueueCommand(clearAllClientsCmd, true);
        }

        /// <summary>
        /// Blocks the calling thread until the clear's completion event is set or three minutes
        /// pass. WaitOne's result is not checked, so the method returns the same way in both cases.
        /// </summary>
        public void BlockingClearAll()
        {
            var waitTimeout = TimeSpan.FromMinutes(3);
            // A fresh ProgressFeedbackData is registered for this command, so its
            // CompletionResetEvent is the one waited on below.
            ProgressFeedbackData progFeedback = new ProgressFeedbackData();
            SystemClearAll(progFeedback);
            progFeedback.CompletionResetEvent.WaitOne(waitTimeout);
        }

        /// <summary>
        /// Queued at the front of the queue with no feedback handler.
        /// </summary>
        internal int SystemWaitForConsoleConfig()
        {
            m_compTrc.TraceEvent(TraceEventType.Information, 0,
                                "SystemWaitForConsoleConfig called.");

            ConsoleConfigurationWaitCommand consoleConfigurationWaitCommand = new ConsoleConfigurationWaitCommand();
            return m_networkSiteCtrl.QueueCommand(consoleConfigurationWaitCommand, true);
        }
        #endregion SYSTEM CODE  

        #region Private stubs
        private void RegisterFeedbackHandler(ServerCommand command, ProgressFeedbackData feedbackData)
        {
            // Without feedback data nothing is registered, and the command runs with no
            // per-command progress handler.
            if (feedbackData != null)
            {
                cmdFeedback.RegisterCommandIdFeedbackHandler(command.JobId, feedbackData);
            }
        }
        #endregion

    }
}
