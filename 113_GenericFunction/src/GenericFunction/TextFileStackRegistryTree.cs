using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;


namespace PRIRORA.GenericFunctionLib
{
	/// <summary>
	/// Persists values of type BoolV, SelectorV,IntV, DoubleV, StringV.
	/// </summary>
	public class TextFileStackRegistryTree : AssemblySerializerRegistryTree
	{
		/// <param name="storage">The associated GenericStorage</param>
		public TextFileStackRegistryTree(DeploymentTokenRegistryTree storage)
		: base(storage)
		{
            // Every instance is registered for its lifetime; the list is never pruned, so load,
            // save and the shutdown wait all cover every object ever created.
            lock (syncRoot)
            {
                instances.Add(this);
            }
		}

		// Delay before the file save operation is performed.
		private const int SaveDelay = 5000; // msec

		// Define a name that would be unlikely to conflict with the name of a user-defined Control
		// that is derived from ConsoleStorage.
		private const string StorageName = "ConsoleStorage";

		/// <summary>
		/// Set on a value change and cleared when a save starts; shutdown waits until no instance
		/// has it set.
		/// </summary>
		private bool saveRequested;
		
		private static readonly SeverityTraceSource storageTrace =
			new SeverityTraceSource(StorageName + "GenericStorage", true);

		// The file name used for load and save operations.
		// Defaults to console name + "ConsoleStorage.cfg", e.g., "LiveAudioConsoleStorage.cfg".
		private static readonly string storageFilePath;

		// All TextFileStackRegistryTree objects created. Static members are shared, and not per-object.
		private static readonly List<TextFileStackRegistryTree> instances;


		// Static to allow shared timer by many TextFileStackRegistryTree objects.
		private static Timer saveTimer;

		// Avoid deadlock caused when Load occurs on MainThread while Background thread is working.
		private static readonly object syncRoot = new object();
		/// <summary>
		/// Once set, value changes no longer restart the save timer.
		/// </summary>
		private static bool shuttingDown;			// Flag to indicate App shutting down.
		/// <summary>
		/// Once set under syncRoot, SaveValuesToFile writes nothing more, so no save can start
		/// after shutdown has stopped waiting.
		/// </summary>
		private static bool savesFinished;           // Exit-Once-Flag


		public static bool InitialisedFromFile
		{
			get { return initialisedFromFile; }
			private set { initialisedFromFile = value; }
		}

		private static bool initialisedFromFile;

		/// <summary>
		/// Sets up the storage file and registers the CSGS commands.
		/// </summary>
		static TextFileStackRegistryTree()
		{
			string _computerName = ProcessUtil.ExecutableName;
			// Both Live executables share one storage file, so the server name is mapped to the
			// name used by the other.
			if (_computerName == "LiveAudioServer") _computerName = "AudioServer"; // Live has two executables
			storageFilePath = Path.Combine(Utils.PaneTokenStubLoader.SelectActivity, _computerName + StorageName + ".cfg");

			// Stays false until the first full load, so value changes applied while loading do not
			// schedule a save that would overwrite the file.
			InitialisedFromFile = false;
			instances = new List<TextFileStackRegistryTree>();
			saveTimer = null;

			// Runs once per process, so the CSGS commands and the shutdown handler are registered
			// only once.
			RegisterCommands();
		}


		/// <summary>
		/// Loads the value of this object from file.
		/// </summary>
		public void AllocateReference()
		{
			TextFileStackRegistryTree.LoadFromFile(this);
		}

		/// <summary>
		/// Method called on callback that post gui elements to screen.
		/// </summary>
		/// <param name="e"></param>
		public override void ShowMenuItem(ValueEventArgs e)
		{   
			// Changes made before the first full load, or during shutdown, are not scheduled for
			// saving.
			if (InitialisedFromFile && !shuttingDown)
			{
                saveRequested = true;
				// Each change pushes the shared timer back, so a burst of changes produces one
				// save 5 s after the last one.
				TextFileStackRegistryTree.RestartSaveTimer();
			}
		}

		private static void RegisterCommands()
		{
			var root = new SymbolScope("CSGS", "Console Storage Generic Storage");
			root.HideMethod(new TeltanexScope("LOAD", "Loads all settings associated with CSGS", LoadCommand));
			root.HideMethod(new TeltanexScope("SAVE", "Saves all settings associated with CSGS", SaveCommand));
			Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(root);
            Utils.NodeDictionaryStubLoader.categoryID += new EventHandler(OnBeginShutDown);
		}

		/// <summary>
		/// Waits for pending saves to finish before shutting down.
		/// </summary>
		public static void ExtractGroup()
		{
            shuttingDown = true;
			var _waitCount = 0;
			// Polls every 100 ms for at most 15000 ms in total; after that it stops waiting and
			// logs the instances still unsaved.
			while (!savesFinished && _waitCount < 15000)
            {
                bool lockTaken = false;
                object obj = null;
                try
                {
                    System.Threading.Monitor.Enter(obj = syncRoot, ref lockTaken);
                    // Checked under syncRoot so that a save running at the same time cannot clear
                    // flags while this decides whether saving is finished.
                    if (!instances.Any(IsSaveRequested))
                        savesFinished = true;
                }
                finally { if (lockTaken) Monitor.Exit(obj); }

                if (!savesFinished)
                {
                    Thread.Sleep(100);
                    _waitCount += 100;
                }
            }

            // After a timeout no further save may start either.
            lock (syncRoot)
            {
                savesFinished = true;
            }

            // Reached after success or timeout; only instances whose change never got written are
            // reported.
            foreach (var _list in instances.Where(HasUnsavedValue))
			{
				SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
					StorageName + "GenericStorage failed to save \"{0}\" before shutting down",
					_list.EnableCondition.GenericAssignerFunction.Id.SignatureString());
			}

		}

		/// <summary>
		/// Called when shutdown begins; waits for the saves on a background task.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void OnBeginShutDown(object sender, EventArgs e)
		{
			var _state = new ShutdownState();

			// Registers one shutdown progress step, which Run completes with 100 once the wait is
			// over.
			_state.progressId = Utils.NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.LoadControl(1);
			// The wait can take up to 15 s, so it runs on a worker task instead of the thread
			// raising the shutdown event.
			Task.Factory.StartNew(_state.Run);
		}

		// Handler of the CSGS LOAD command.
        private static void LoadCommand()
        {
            TextFileStackRegistryTree.DisposeActivity();
        }

        /// <summary>
        /// Loads all the values from file. Should be done at startup.
        /// </summary>
        public static void DisposeActivity()
		{
            TextFileStackRegistryTree.LoadFromFile(null);
		}

		/// <summary>
		/// LoadFromFile will load values from file, but not notify the value-state 
		/// machine. If the value's Control has not yet been created, then 
		/// ConsoleStorage will apply the values upon the Control->Explorer 
		/// event. I.e., upon the Explorer "Show window" event.
		/// Why? The Explorer "Enable" event notifies the AlgoScript machine of 
		/// every value, regardless of what Control creates the function. 
		/// </summary>
		/// <param name="target">If the target parameter is null, then the TextFileStackRegistryTree objects 
		/// will be sought. Otherwise, the target parameter is used directly.</param>
        private static void LoadFromFile(TextFileStackRegistryTree target)
		{
			// Stays false when the file is missing or cannot be read; then nothing is applied, but
			// a full load still marks the state as initialised.
			var _result = false;
			var _valueKeeperList = new List<FuncStore>();

			try
			{
				if (File.Exists(storageFilePath))
				{
					using (Stream _stream = File.Open(storageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						var _serializer = new DataContractSerializer(typeof(List<FuncStore>));
						_valueKeeperList = (List<FuncStore>)_serializer.ReadObject(_stream);
					}

					_result = true;
				}
			}
			catch (Exception _e)
			{
				storageTrace.TraceEvent(TraceEventType.Error, 0,
									 "Could not load values from file with: {0}", _e);
				// Only a file that cannot be parsed is deleted; I/O errors leave the file in
				// place. After deletion the full-load branch below recreates it.
				if (_e is XmlException || _e is SerializationException)
				{
					// Probably due to the change of .Net version - silently delete the corrupted file
					SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0,
						"Console storage file has been detected as corrupted. Deleting.");
					File.Delete(storageFilePath);
				}
			}

			// A null target means a full load that matches every instance by name and ends the
			// startup phase; a single target only takes its own entry.
			var _checkForImplicit = target == null;

			if (_result)
			{
				try
				{
					foreach (var _keepvalue in _valueKeeperList)
					{
						TextFileStackRegistryTree _list = null;
						var _value = new NameMatcher();
						_value.store = _keepvalue;

						if (_checkForImplicit)
                            _list = TextFileStackRegistryTree.instances.Find(_value.Matches);
						else
							_list = target.EnableCondition.GenericAssignerFunction.Id.SignatureString() == _value.store.NameKey ?
								target : null;
						if (_list != null)
						{
                            // Loading is raised around DeployStore, and false is passed to it, so
                            // the applied value is not handled as a user change.
                            _list.Loading = true;
                            try
                            {
                                _list.EnableCondition.DeployStore(_value.store.FuncVal, false);
                            }
                            catch (Exception _e)
                            {
                                storageTrace.TraceEvent(TraceEventType.Error, 0,
                                                 "Could not set values with: {0}", _e);
                            }
                            finally
                            {
                                _list.Loading = false;
                            }
						}
					}
				}
				catch (Exception _e)
				{
					storageTrace.TraceEvent(TraceEventType.Error, 0,
									 "Could not set values with: {0}", _e);
				}
			}

			// Only the full load sets InitialisedFromFile; single-item loads leave the startup
			// state unchanged.
			if (_checkForImplicit)
			{
				InitialisedFromFile = true;
				if (!File.Exists(storageFilePath))
				{
					SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
						"Console storage file not detected. Creating.");

					// A missing or just-deleted file is written again after the normal delay, from
					// the current values.
					TextFileStackRegistryTree.RestartSaveTimer();
				}
			}
		}

        // Handler of the CSGS SAVE command.
        private static void SaveCommand()
        {
            // Runs on a worker task, so the command returns before the file has been written.
            StartSaveTask(null);
        }

        /// <summary>
		/// Called internally to save to file.
		/// </summary>
		/// <param name="state"></param>
		private static void StartSaveTask(object state)
		{
            Task.Factory.StartNew(TextFileStackRegistryTree.SaveValuesToFile);
        }

		/// <summary>
		/// Internal delayed call for saving.
		/// </summary>
        private static void RestartSaveTimer()
		{
            // One timer is shared by all instances and fires once; Change restarts the full 5000
            // ms delay instead of adding a second timer.
            if (saveTimer == null)
                saveTimer = new Timer(TextFileStackRegistryTree.StartSaveTask, null,
					SaveDelay, Timeout.Infinite);
			else
                saveTimer.Change(SaveDelay,Timeout.Infinite);
		}

        private static bool IsSaveRequested(TextFileStackRegistryTree item)
        {
            return item.saveRequested;
        }

        private static bool HasUnsavedValue(TextFileStackRegistryTree item)
        {
            return item.saveRequested;
        }

        /// <summary>
        /// Perform actual saving after a delay
        /// </summary>
        private static void SaveValuesToFile()
		{
			try
			{
				// Paired with DisconnectDialog in the finally block, on every path.
				Utils.StoreEventArgsStubLoader.SplitStore("SaveValuesToFile");

				// Avoid deadlock caused when Load occurs on MainThread while Background thread is working.
				bool lockTaken = false; object obj = null;
				try
				{
					System.Threading.Monitor.Enter(obj = syncRoot, ref lockTaken);

					// After the shutdown wait has ended nothing more is written, so no file write
					// is left half-done at exit.
					if (!savesFinished)
					{
                        foreach (var _list in instances)
                        {
                            // Flags are cleared before writing, so a change that lands during the
                            // write sets its flag again and gets saved later.
                            _list.saveRequested = false;
                        }

						var _valueKeeperList = TextFileStackRegistryTree.instances
							.Select(TextFileStackRegistryTree.CreateFuncStore).ToList();

						try
						{
							// The storage file is created with FileMode.Create right after, which
							// truncates and overwrites the previous contents.
							Utils.PaneTokenStubLoader.ToggleConfig(Utils.PaneTokenStubLoader.SelectActivity, null,
								null, null);

							using (Stream _stream = File.Open(storageFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
							{
								var _serializer = new DataContractSerializer(typeof(List<FuncStore>));
								_serializer.WriteObject(_stream, _valueKeeperList);
							}
						}
						catch (Exception _e)
						{
							storageTrace.TraceEvent(TraceEventType.Error, 0,
								"Could not save values to file with: {0}", _e);

							foreach (var _item in instances)
							{
								_item.saveRequested = true;
							}

							// Schedule the delayed save processing again.
							TextFileStackRegistryTree.RestartSaveTimer();
						}
					}
				}
				finally
				{
					if (lockTaken) Monitor.Exit(obj);
				}
			}
			catch (System.Exception _e)
			{
				storageTrace.TraceEvent(TraceEventType.Error, 0, "SaveValuesToFile: {0}", _e);
				// Rethrows only where unhandled exceptions end the process; otherwise the error is
				// logged and the task ends quietly.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
			finally
			{
				Utils.StoreEventArgsStubLoader.DisconnectDialog();
			}
		}


        private static FuncStore CreateFuncStore(TextFileStackRegistryTree item)
        {
            FuncStore _value = new FuncStore();
            _value.NameKey = item.EnableCondition.GenericAssignerFunction.Id.SignatureString();
            _value.FuncVal = item.EnableCondition.CurrentUngroupedValue;
            return _value;
        }

        private sealed class ShutdownState
        {
            public int progressId;

            public void Run()
            {
                try
                {
                    Utils.StoreEventArgsStubLoader.SplitStore("PrepareForShutdown");

                    TextFileStackRegistryTree.ExtractGroup();

                    Utils.NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.QuoteOptions(progressId, 100);
                }

                catch (Exception _e)
                {
                    TextFileStackRegistryTree.storageTrace.TraceEvent(TraceEventType.Error, 0,
                        "PrepareForShutdown: Exception: {0}", _e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                }
                finally
                {
                    Utils.StoreEventArgsStubLoader.DisconnectDialog();
                }
            }
        }

        private sealed class NameMatcher
        {
            public FuncStore store;

            public bool Matches(TextFileStackRegistryTree item)
            {
                // An entry matches an instance by exact, case-sensitive equality of the function
                // signature string.
                return item.EnableCondition.GenericAssignerFunction.Id.SignatureString() == this.store.NameKey;
            }
        }
	}
}
