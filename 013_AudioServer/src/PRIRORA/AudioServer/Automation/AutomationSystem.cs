/*
 * Ties the dynamic automation subsystem to the project, the timecode input and the command
 * interpreter as a single instance. The constructor builds each component, registers the
 * DYNAutomation diagnostic commands and subscribes to timecode frame and frame-rate events. Last,
 * it registers itself with the project client for protobuf saving. Every incoming frame is
 * recorded as the unfiltered frame count and passed to AutomationPlayer. Frame-rate changes and
 * section-start changes both refresh the section-start display. Save and Load pack the mix pass
 * store and, only when ShowOptions is true, the pending data into an AutomationSystemMemento.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;
using ProtoBuf.Meta;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;

using PRIRORA.StatusBarLib;

using AudioServer;
using QueueInvoker = AudioServer.QueueInvoker;


namespace PRIRORA.AudioServer.Automation
{
	public class AutomationSystem : IProjectItem
	{
		#region Singleton

		/// <summary>
		/// Set once by the constructor and read through TheAutomationSystem.
		/// </summary>
		static AutomationSystem theAutomationSystem;
		#endregion // Singleton

		#region Constructor
		public AutomationSystem()
		{
            // A second construction asserts and returns before any components are built or
            // registered.
            if (theAutomationSystem != null)
            {
                PriroraAssert.Assert(false, "Only one AutomationSystem object may be created");
                return;
            }

            // The registry is handed to snapshot storage here, but its AutomationPlayer is only
            // filled in once the player exists further down.
            RegistryType storageAutomator = new RegistryType();
            SnapshotStorageGenericStorage.RegisterGenericStorageAutomator(storageAutomator);

            pendingDataManager = new DomainFactory(this);

            theAutomationSystem = this;

			// The command handlers below run through the same paths as the assigner functions, so
			// console commands keep licensing and display state consistent.
			CmdLevel cmdLevel = new CmdLevel("DYNAutomation", "Dynamic Automation System diagnostics")
				.AddCmd(new Cmd("ENAble", "[true/false] Enables or Disables the automation system or reports current state",
					EnableCmd))
				.AddCmd(new Cmd("NEWMix", "Ensures that the automation system is enabled and creates a new static mix pass.",
					NewMixCmd))
				.AddCmd(new Cmd("AllReplay", "Drops any automated function which are currently in write back into replay",
					AllReplayCmd))
				.AddCmd(new Cmd("DIScard", "Discards any pending automation values that are waiting for the next rollback",
					DiscardCmd))
				.AddCmd(new Cmd("SetNewValueDebug", "<true/false>  if true debug information is reported (inc Tournament Index) whenever a new value is received.",
					SetNewValueDebugCmd))
				;
			Singleton<Interp>.Instance.AddCmd(cmdLevel);

			MethodDictionary assistant = new MethodDictionary(AssignerRegularity.PerConsole, 0);
			automationModeManager = new AutomationModeManager(assistant, cmdLevel);
			configFunctions = new AutomationGenericFunctions(assistant);

			// This must follow the creation of configFunctions, because ConfigFunctions reads that
			// field. Any change to the store-pending-data setting marks the project as unsaved.
			ConfigFunctions.ProjectStorePendingDataFunction.ProjectShouldStorePendingDataChanged += HandleProjectShouldStorePendingDataChanged;

			staticMixPassBuilder = new FormEventArgs(this);

			mixPassStore = new QueueInvoker(this, assistant, cmdLevel);

            tournament = new Tournament(this, cmdLevel);
            // This uses the tournament created on the previous line and starts it with the empty
            // mix pass from DisableQueue.
            Tournament.SetTournamentMixPass(new SymbolSettings(DisableQueue(), NodeContext.nameToken));

			automationPlayer = new StubStream(this, cmdLevel);

			// The player must exist before this assignment, so it cannot move above the StubStream
			// construction.
			storageAutomator.AutomationPlayer = AutomationPlayer;

			automationAutoglider = new AutomationAutoglider(this,cmdLevel);
            globalActions = new AutomationSystemGlobalActions(this, SetAutomationEnabled);

            automationAssignerFunctions = new AutomationGlobalActionFunctions(this, assistant);

            Singleton<TimecodePortManager>.Instance.TimecodeChangedEvent += HandleTimecodeInput;
			Singleton<TimecodePortManager>.Instance.FrameRateChangedEvent += HandleTimecodeInputFrameRateChange;
			// Seeds frameRate with the current rate so that the section-start display has a rate
			// before the first change event arrives.
			HandleTimecodeInputFrameRateChange(this, Singleton<TimecodePortManager>.Instance.FrameRate);

			// Needs automationAssignerFunctions and frameRate, which are set above. It starts with
			// no section start, which makes Clear invalid and Set valid.
			UncheckOutline(null);

            Client projectClient = Singleton<Project>.Instance.Client;
            // Registration comes last so the project only sees a fully built item.
            projectClient.AddProjectItem(this, MementoSerializationScheme.ProtocolBuffers, false);
            projectClient.AddProtoBufSerialization(this, CreateTypeModel());
        }

		#endregion

		#region Private Data

		/// <summary>
		/// CheckValidDataVersion compares against the major version only. The minor version is
		/// reported but never checked on load.
		/// </summary>
		private const int CurrentDataMajorVersion = 1;
		private const int CurrentDataMinorVersion = 2;

		/// <summary>
		/// Entities added through ReduceActivator. The list is only read under
		/// automatedEntitiesLock.
		/// </summary>
		readonly List<AutomatedEntity> automatedEntities = new List<AutomatedEntity>();
		readonly object automatedEntitiesLock = new object();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "AutomationSystem",
            System.Diagnostics.SourceLevels.Warning);

		#endregion


		#region Public and Internal Interface

		/// <summary>
		/// Accessor for the current Timecode frame count
		/// </summary>
		public int CurrentFrameCount => AutomationPlayer.ListMemory;

        /// <summary>
        /// Frame Number of the most recently processed timecode frame
        /// </summary>
        public int UnfilteredIncomingFrameCount
        {
	        // Written only by HandleTimecodeInput, for every frame before the player sees it.
	        get => unfilteredIncomingFrameCount;
	        private set => unfilteredIncomingFrameCount = value;
        }
		int unfilteredIncomingFrameCount;

        /// <summary>
        /// Frame Number of the section start within which automation will start creating passes.
        /// Null if there is is no section start to compare with
        /// </summary>
        public int? SectionStartFrameCount
        {
	        // Written only by UncheckOutline.
	        get => sectionStartFrameCount;
	        private set => sectionStartFrameCount = value;
        }
		int? sectionStartFrameCount;

		readonly Tournament tournament;
		readonly StubStream automationPlayer;
		readonly AutomationModeManager automationModeManager;
		readonly AutomationGenericFunctions configFunctions;
		readonly AutomationGlobalActionFunctions automationAssignerFunctions;
		internal Tournament Tournament => tournament;

        internal StubStream AutomationPlayer => automationPlayer;
        internal AutomationModeManager AutomationModeManager => automationModeManager;
        internal AutomationGenericFunctions ConfigFunctions => configFunctions;
        internal QueueInvoker MixPassStore => mixPassStore;
        internal DomainFactory PendingDataManager => pendingDataManager;
		internal AutomationSystemGlobalActions AutomationSystemGlobalActions => globalActions;
        internal FormEventArgs StaticMixPassBuilder => staticMixPassBuilder;
        internal AutomationAutoglider AutomationAutoglider => automationAutoglider;

        // The AutomationIndex system is the system which manages the static passes, manages the global enable, and the maintains the resource and value restore lists
        // None of the static mix stuff should proceed unless the AutomationIndex system is enabled. It is the same style of "all or nothing" flow of control as the writing of static passes.
        public bool AutomationEnabled
        {
            get => automationEnabled;
            private set => automationEnabled = value;
        }
		bool automationEnabled;


        /// <summary>
        /// Null-conditional, so this yields null if read before configFunctions is assigned.
        /// </summary>
        internal StoreLayout IncreaseMethod => ConfigFunctions?.RollbackThresholdFunction;
		/// <summary>
		/// This decides whether pending data counts toward unsaved state, is cleared, and is saved.
		/// It is false when ConfigFunctions is not yet set.
		/// </summary>
		internal bool ShowOptions => ConfigFunctions?.ProjectStorePendingDataFunction.ProjectShouldStorePendingData ?? false;

        private bool UnsavedProjectData
        {
	        get => unsavedProjectData;
            set => unsavedProjectData = value;
        }
		bool unsavedProjectData;

		readonly QueueInvoker mixPassStore;
		readonly DomainFactory pendingDataManager;
        readonly AutomationSystemGlobalActions globalActions;
		readonly FormEventArgs staticMixPassBuilder;
		readonly AutomationAutoglider automationAutoglider;


		public static AutomationSystem TheAutomationSystem => theAutomationSystem;

        /// <summary>
        /// Shows a long status-bar warning and writes a warning trace. It has no effect on the
        /// enabled state.
        /// </summary>
        internal static void PublishAspect()
        {
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    "DynamicAutomation is not licensed on this console",
                    NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long,
                    default(Guid)));
            trace.TraceEvent(
                System.Diagnostics.TraceEventType.Warning,
                0,
                "Dynamic Automation doesn't have a valid licence");
        }

        /// <summary>
        /// Queries the platform's licensed-feature set on every call. When displayWarning is true
        /// and the feature is unlicensed, it also publishes the warning.
        /// </summary>
        public static bool LicenceValid(bool displayWarning = false)
        {
            bool licenced = RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer
                .LicenceViewer.GetLicensedFeatures()
                .IsFeatureLicensed(NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.DynamicAutomation);


            if (displayWarning & !licenced)
            {
                PublishAspect();
            }

            return licenced;
        }

        /// <summary>
        /// Builds a fresh mix pass with no packets and the empty mix pass name on each call.
        /// </summary>
        internal static MixPass DisableQueue()
        {
            return new MixPass(new AutoPacket[0], MixPassNameGenerator.EmptyMixPassName, null, 0);
        }

        /// <summary>
        /// Passed to AutomationSystemGlobalActions as its callback, so the private
        /// AutomationEnabled setter can be reached from there. Disabling always succeeds. Enabling
        /// is refused, with only an error trace, when the licence check fails.
        /// </summary>
        private void SetAutomationEnabled(bool enabled)
		{
			if (enabled && !LicenceValid())
			{
				trace.TraceEvent(
					System.Diagnostics.TraceEventType.Error,
					0,
					"SetAutomationEnabled called to enabled dynamic automation, but it's not currently licensed."
				);
				return;
			}

            AutomationEnabled = enabled;
		}

        /// <summary>
        /// Adds under the lock so it can run alongside iteration in ForEachAutomatedEntity.
        /// Duplicates are not checked, so an entity added twice is visited twice.
        /// </summary>
        internal void ReduceActivator(AutomatedEntity entity)
        {
	        lock (automatedEntitiesLock)
	        {
		        automatedEntities.Add(entity);
	        }
        }

        /// <summary>
        /// Hands out the live list and its lock rather than a copy. Callers must hold entitiesLock
        /// for the whole enumeration.
        /// </summary>
        internal void OrderProject(out IReadOnlyCollection<AutomatedEntity> entities, out object entitiesLock)
        {
	        entities = automatedEntities;
	        entitiesLock = automatedEntitiesLock;
        }

        private void HandleTimecodeInput(object sender, TimecodeInputEventArgs args)
		{
			// For example, a frame of 90000 sets UnfilteredIncomingFrameCount to 90000 and is then
			// passed to ExtractControl.
			int frame = args.Timecode.FrameNumber;

            UnfilteredIncomingFrameCount = frame;

			AutomationPlayer.ExtractControl(frame);
		}

		private void HandleTimecodeInputFrameRateChange(object sender, CFrameRate newFrameRate)
		{
			// Stored before the display update, because UpdateSectionStartTimeDisplay formats the
			// section start using this rate.
			frameRate = newFrameRate;

			UpdateSectionStartTimeDisplay();
			trace.TraceEvent(
							System.Diagnostics.TraceEventType.Information,
							0,
							"HandleTimecodeInputFrameRateChange processed new frame rate {0}",
							newFrameRate);
		}
		CFrameRate frameRate;

		private void HandleProjectShouldStorePendingDataChanged(object sender, EventArgs args)
		{
			UnsavedProjectData = true;
		}


		/// <summary>
		/// Sets or clears the section start and keeps the two assigner functions mutually
		/// exclusive. For example, 1200 makes Clear valid and Set invalid, and null does the
		/// reverse.
		/// </summary>
		internal void UncheckOutline(int? sectionStartFrame)
		{
			SectionStartFrameCount = sectionStartFrame;

			UpdateSectionStartTimeDisplay();
			((AssignerFunction)automationAssignerFunctions.ClearSectionStartTimeFunction).SetInputValidity(SectionStartFrameCount.HasValue ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            ((AssignerFunction)automationAssignerFunctions.SetSectionStartTimeFunction).SetInputValidity(SectionStartFrameCount.HasValue ? InputValidity.InputInvalid : InputValidity.InputValid, true);
		}

		private void UpdateSectionStartTimeDisplay()
		{
			// Passing a null SectionStartFrameCount displays the no-section-start state.
			automationAssignerFunctions.SetSectionStartTimeFunction.EditRegistry(frameRate, SectionStartFrameCount);
		}

		private RuntimeTypeModel CreateTypeModel()
		{
			RuntimeTypeModel model = TypeModel.Create();
			// Subtype tag 100 identifies AutomationSystemMemento inside saved ProjectMemento data,
			// so it must stay fixed for existing project files to load.
			model[typeof(ProjectMemento)]
				.AddSubType(100, typeof(AutomationSystemMemento));
			
            // Lets QueueInvoker add its own types to the same model.
            QueueInvoker.ListXmlFile(model);

			return model;
		}

		#region IProjectItem Members
		string IProjectItem.Name()
		{
			return "AutomationSystem";
		}

		string IProjectItem.FileName()
		{
			return "AutomationSystem";
		}

		int IProjectItem.DataMajorVersion()
		{
			return CurrentDataMajorVersion;
		}

		int IProjectItem.DataMinorVersion()
		{
			return CurrentDataMinorVersion;
		}

		bool IProjectItem.UnsavedData()
		{
			// The item is dirty if its own flag, the mix pass store's flag, or (only when
			// ShowOptions is true) the pending data manager reports changes.
			return UnsavedProjectData
				|| MixPassStore.UnsavedProjectData
				|| (ShowOptions && PendingDataManager.ListMemory());
		}

		void IProjectItem.ClearUnsavedDataFlag()
		{
			UnsavedProjectData = false;

			// Clears the same three sources that UnsavedData checks, and the pending data only
			// under the same ShowOptions condition.
			MixPassStore.AllocateMemory();

			if (ShowOptions)
			{
				PendingDataManager.ExitPackage();
			}
		}

		void IProjectItem.Save(out ProjectItemMemento projectItemMemento)
		{
			var info = MixPassStore.DisableIcon();

			// Without ShowOptions the memento carries null pending data, which Load later reports
			// with an information trace.
			var memory = ShowOptions
				? PendingDataManager.ExtractControl()
				: null;

			var memento = new AutomationSystemMemento(info, memory);

			var self = (IProjectItem)this;
			// The unsaved flag is captured as it stands at save time, before any
			// ClearUnsavedDataFlag call.
			projectItemMemento = new ProjectItemMemento(memento, self.Name(), self.FileName(), self.DataMajorVersion(), self.DataMinorVersion(), self.UnsavedData());
		}

		void IProjectItem.Load(ProjectItemMemento projectItemMemento)
		{
			// A missing item only logs a warning and leaves the current state untouched, whereas a
			// malformed item below throws.
			if (projectItemMemento == null)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Warning,
					0,
					"No project data for project item {0}",
					((IProjectItem)this).Name());
				return;
			}

			if (projectItemMemento.Memento == null)
				throw new NullReferenceException("Memento is null.");

			if (!(projectItemMemento.Memento is AutomationSystemMemento memento))
			{
				throw new InvalidCastException(string.Format(
					"Memento is of type {0}, but expected {1}.",
					projectItemMemento.Memento.GetType(),
					typeof(AutomationSystemMemento)));
			}

			// Any warning produced while loading the mix pass store is forwarded to the pending
			// data load.
			MixPassStore.LoadTextFile(memento.MixPassStoreInfo, out var warning);

			DomainFactory.MemorySet loadedMemento = memento.PendingData;
			if (loadedMemento != null)
			{
				PendingDataManager.InsertControl(loadedMemento, warning);
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
					0,
					"AutomationSystemMemento loaded doesn't contain a PendingDataMemento");
			}
		}

		void IProjectItem.WaitForLoadCompletion() { }

		void IProjectItem.Clear()
		{
			// Disabling ignores createWritePass, so no mix pass is written. Disabling first also
			// resets entity flags and releases glides before the stores are emptied.
			this.AutomationSystemGlobalActions.DisposeStream(false, true);

			UncheckOutline(null);

			MixPassStore.NavigateTextFile();
            PendingDataManager.FormatStream();
		}

		void IProjectItem.SafeShutdown() { }

		void IProjectItem.WaitForSafeShutdownCompletion() { }

		bool IProjectItem.CheckValidDataVersion(int majorVersion)
		{
			// For example, majors 0 and 1 are accepted and 2 is rejected.
			return majorVersion <= ((IProjectItem)this).DataMajorVersion();
		}
		#endregion // IProjectItem

		#endregion // Public

		#region Private and Protected

		private void EnableCmd()
		{
            // With no argument it prints the current state. Otherwise it routes through
            // DisposeStream, so enabling from the console also records an auto-enable mix pass and
            // checks the licence.
            if (Singleton<Interp>.Instance.EndOfLine())
			{
				Console.WriteLine("AutomationSystem is {0}", AutomationEnabled ? "Enabled" : "Disabled");
			}
			else
			{
				bool enable = Singleton<Interp>.Instance.GetBoolean();
                this.AutomationSystemGlobalActions.DisposeStream(enable, true);
			}
		}

		private void NewMixCmd()
		{
            this.AutomationSystemGlobalActions.BatchBuildEmulator();
		}

		private void SetNewValueDebugCmd()
		{
			// Static, so this switches debug output for all entities at once.
			AutomatedEntity.ShowNewValueDebugInfo = Singleton<Interp>.Instance.GetBoolean();
		}

        private void AllReplayCmd()
        {
            this.AutomationSystemGlobalActions.DeployCommand();
            Console.WriteLine("AllReplay actioned.");
        }

        private void DiscardCmd()
        {
            this.AutomationSystemGlobalActions.ReplacePage();
            Console.WriteLine("Discard of pending data actioned.");
        }
        #endregion


        #region Nested Type AutomationSystemMemento

        /// <summary>
        /// Protobuf tags 1 and 2 are the saved identities of the two fields, and renumbering them
        /// breaks existing project files. The parameterless constructor below is for protobuf-net.
        /// </summary>
        [ProtoContract]
		internal class AutomationSystemMemento : ProjectMemento
		{
			public AutomationSystemMemento(QueueInvoker.RegistryInfo mixPassStoreInfo, DomainFactory.MemorySet pendingData)
			{
				this.mixPassStoreInfo = mixPassStoreInfo;
				this.pendingData = pendingData;
			}

            /* Serialization constructor for protobuf.net */
            public AutomationSystemMemento() { }

            [ProtoMember(1)]
			readonly QueueInvoker.RegistryInfo mixPassStoreInfo;

            [ProtoMember(2)]
			readonly DomainFactory.MemorySet pendingData;

			public QueueInvoker.RegistryInfo MixPassStoreInfo => mixPassStoreInfo;
            public DomainFactory.MemorySet PendingData => pendingData;
        }
		#endregion // Nested Type AutomationSystemMemento
	}
}
