/*
 * Sets up how the audio server application starts and stops, on top of the AudioServerApp base
 * class. ConfigureInitParameters stores keyed values, each key being a step name, a dot and a
 * parameter name. ConfigureInitOrder places three groups of named steps into the base init
 * sequence: a timer step near the start, a long chain of service steps at the end of the main
 * section, and a final group after the "ForceGc2" step. Steps run in the order listed, so later
 * steps rely on singletons set up earlier; for example, the assigner is created before
 * connectivity and the project server before its client. At shutdown the class forwards background
 * save progress and runs a final save and SafeShutdown on a worker task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.AudioUtils;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioServer.TimecodeLib;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardServer;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;

using Process = System.Diagnostics.Process;


namespace LiveAudioServer
{
	internal class ComponentTableConditionInfo : AudioServerApp
	{
		public ComponentTableConditionInfo()
		{
		}

		/// <summary>
		/// Casts the base Assigner with "as", so this is null until the "Assigner" init step has
		/// run or if Assigner holds another type; CreateConnectivity and StartNameService
		/// dereference it and must run after that step.
		/// </summary>
		public DeploymentDesignerConditionInfo CloseDisk
		{
			get { return Assigner as DeploymentDesignerConditionInfo; }
		}

		protected override void ConfigureInitParameters()
		{
			base.ConfigureInitParameters();
			InitParameters.AddParameter("AddConsoleInitSections.IsAssignerServer", true);
			InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "AudioServer");
			InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2324);
			InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", true);
			InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LocalMachine);
			// This adapter list matches the one DeploymentDesignerConditionInfo.ReduceOutline
			// passes to NetworkSetup, so the two should be changed together.
			InitParameters.AddParameter("DetectNetworkAdapters.RestorableAdapterIds", new[]
			{
				NetAdapterId.OSComm3,     NetAdapterId.OSComm4,        //Tempest Next >=0.27
			});
			InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.AudioServer);
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.LiveAudioServer");
			InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", false);
			InitParameters.AddParameter("GarbageTest.HighMemoryUse", 6442450944L);	// 6.0 GB
			InitParameters.AddParameter("GarbageTest.NormalMemoryUse", 4294967296L);	// 4.0 GB
			InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 104857600L);	// 100 MB
			InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 419430400L);	// 400 MB
		}

		protected override void ConfigureInitOrder()
		{
			base.ConfigureInitOrder();
			InitSection beginLateMainInitSection = new InitSection("LiveAudioServerApp.Begin", false);
			beginLateMainInitSection.AddLast(CreateInitElement("SetSystemTimerResolution", SetSystemTimerResolution));
			// Inserting right after the console app's begin section makes the timer resolution
			// step run before any main section step.
			TopLevelInitSection.AddAfter(GetConsoleAppBeginInitSection(), beginLateMainInitSection);

			// The late steps are appended to the end of the base main section, so they run after
			// all of its own steps.
			AddLateMainInitElements(GetConsoleAppMainInitSection());

			InitSection midEndMainIniInitSection = new InitSection("LiveAudioServerApp.MidEndInit", false);
			AddMidEndInitElements(midEndMainIniInitSection);
			// The "ForceGc2" step must already exist in the end section; these steps run straight
			// after it and before the rest of that section.
			GetConsoleAppEndInitSection().AddAfter("ForceGc2", midEndMainIniInitSection);
		}

		private void AddLateMainInitElements(InitSection lateMainInitSection)
		{
			// Each init element pairs a label with a delegate that receives the InitParameters;
			// the lambdas here ignore that argument.
			lateMainInitSection.AddLast(CreateInitElement("Early Static Construction", (foo) => DoEarlyStaticConstruction()));
			lateMainInitSection.AddLast(CreateInitElement("Register Assigner EventArgs For Dante Types", (foo) => RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes()));
			lateMainInitSection.AddLast(CreateInitElement("Register Assigner EventArgs For IO Net Types", (foo) => ConsoleIONetworkTypesUtil.RegisterAssignerEventArgsForSolraLorTypes()));
			// Progress reporters with rising values of 20, 40 and 70 are placed between groups of
			// steps to mark how far the chain has got.
			lateMainInitSection.AddLast(CreateInitProgressReporter(20));

			// Must come before "Connectivity", which reaches the assigner through CloseDisk.
			lateMainInitSection.AddLast(CreateInitElement("Assigner", CreateAssigner));
			// The project server has to exist before "Register DSP Engine With Project" reads
			// Server.Feedback and before the client is started in "Local Project Client".
			lateMainInitSection.AddLast(CreateInitElement("Project Server", (foo) => Singleton<Project>.Instance.InitServer()));
			lateMainInitSection.AddLast(CreateInitElement("Connectivity", CreateConnectivity));
			lateMainInitSection.AddLast(CreateInitElement("Start Sync Card Service", (foo) => Singleton<SyncCardServiceManager>.Instance.StartSyncCardService()));
			// The handler returned by the sync card service for local surface 1 is passed in when
			// the adapter is found, so this step depends on the service started in the step before
			// it.
			lateMainInitSection.AddLast(CreateInitElement("Sync Card Proxy Manager", (foo) => Singleton<SyncCardAdapterManager>.Instance.FindAdapterAndRegisterCard(new SurfaceId(ConnectivityMode.Local, 1), Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.Local, 1)))));
			lateMainInitSection.AddLast(CreateInitElement("Timecode", (foo) => TimecodeSetup.Init()));
			// Each DSP hardware variant maps to a boot file; Variant1 and Variant4 share the same
			// file.
			lateMainInitSection.AddLast(CreateInitElement("DSP Engine", (foo) => DspEngine.Init(true, Singleton<SystemModel>.Instance.CurrentModel, Singleton<SystemSampleRate>.Instance, "DspBootCode\\Monitor.rtb", new Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, string>
			{
				{ ConsoleHardwareConfiguration.DspHardwareVariant.Variant1, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },
				{ ConsoleHardwareConfiguration.DspHardwareVariant.Variant4, "DspBootCode\\HardwareVariant1\\DspEngineBoot_HwVar1.rtb" },

				{ ConsoleHardwareConfiguration.DspHardwareVariant.Variant2, "DspBootCode\\HardwareVariant2\\DspEngineBoot_HwVar2.rtb" },

				{ ConsoleHardwareConfiguration.DspHardwareVariant.Variant3, "DspBootCode\\HardwareVariant3\\DspEngineBoot_HwVar3.rtb" },

				{ ConsoleHardwareConfiguration.DspHardwareVariant.Variant7, "DspBootCode\\HardwareVariant7\\DspEngineBoot_HwVar7.rtb" },
			}, "198.51.100.1", "", "", "")));

			lateMainInitSection.AddLast(CreateInitElement("Modal Dialogue Service", (foo) => DialogService.CreateService()));
			lateMainInitSection.AddLast(CreateInitElement("Modal Dialogue Manager", (foo) => DialogClient.CreateClient(ComponentType.AudioServer)));

			lateMainInitSection.AddLast(CreateInitElement("Register DSP Engine With Project", (foo) => Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DspEngine.DspConnectionHandler));
			lateMainInitSection.AddLast(CreateInitElement("Local Project Client", (foo) =>
			{
				ActivatorDictionaryConditionInfo activator = new ActivatorDictionaryConditionInfo(ComponentType.AudioServer);
				Singleton<Project>.Instance.InitClient(activator);
			}));

			// Built from the project client, so it has to follow "Local Project Client".
			lateMainInitSection.AddLast(CreateInitElement("Generic Storage Legacy Project Items", (foo) => new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client, new[] { GenericStorageProjectItemType.LegacyObsoleteGenericValues, GenericStorageProjectItemType.LegacyObsoleteBoolValues })));
			lateMainInitSection.AddLast(CreateInitProgressReporter(40));

			// Shared audio server steps go here; "Solo GPI Link" below reads
			// CentreSection.TheCentreSection, so it stays after them.
			AddCommonAudioServerEntriesToInitSection(lateMainInitSection);
			lateMainInitSection.AddLast(CreateInitElement("Solo GPI Link", (foo) =>
				{
					// The link starts from the current broadcast solo mode value, and subscribing
					// DisconnectNetwork keeps it in step with each later change.
					EditorStackConditionInfo uiConditionInfo = new EditorStackConditionInfo(CentreSection.TheCentreSection.BroadcastSoloModeFunction.CurrentBoolValue.BoolValue);
					CentreSection.TheCentreSection.BroadcastSoloModeFunction.BroadcastSoloModeChanged += uiConditionInfo.DisconnectNetwork;
				}
			));
			lateMainInitSection.AddLast(CreateInitElement("Automation", (foo) =>
				{
					CueManager cueManager = Singleton<CueManager>.Instance;
					// When the cue manager raises this event, every sync card GPO is cleared.
					cueManager.ProjectClearGpioClearTempBodge += Singleton<SyncCardAdapterManager>.Instance.ClearAllGpos;
				}
			));
			lateMainInitSection.AddLast(CreateInitElement("Presets", (foo) => Singleton<PresetManager>.Instance.Init()));
			lateMainInitSection.AddLast(CreateInitElement("CopyManager", (foo) => new CopyManager()));
			lateMainInitSection.AddLast(CreateInitElement("Backup Functions", (foo) =>
				{
					BackupFunctions backupFunctions = Singleton<BackupFunctions>.Instance;
				}
			));
			lateMainInitSection.AddLast(CreateInitElement("Brightness Settings", (foo) => Singleton<BrightnessSettingManager>.Instance.Init()));
			lateMainInitSection.AddLast(CreateInitElement("LayerBank Settings", (foo) => Singleton<LayerBankSettingManager>.Instance.Init()));

			lateMainInitSection.AddLast(CreateInitProgressReporter(70));

			lateMainInitSection.AddLast(CreateInitElement("Timecode Settings", (foo) => TimecodeSetup.LateInit()));
			lateMainInitSection.AddLast(CreateInitElement("ConsoleStorageGenericStorageLoad", (foo) => ConsoleStorageGenericStorage.LoadValuesFromFile()));
			// Marking the client ready for load comes last, after the settings and the generic
			// storage values have been loaded.
			lateMainInitSection.AddLast(CreateInitElement("Project Set Ready For Load", (foo) => Singleton<Project>.Instance.SetClientReadyForLoad()));
		}

		private void AddMidEndInitElements(InitSection midEndMainInitSection)
		{
			midEndMainInitSection.AddLast(CreateInitElement("Start Name Service", StartNameService));
			// The process priority is raised only in this late group, after all of the main init
			// has finished.
			midEndMainInitSection.AddLast(CreateInitElement("Set Process Priority", (foo) => Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.AboveNormal));
			midEndMainInitSection.AddLast(CreateInitElement("Start Cue Manager checking for changes", (foo) => Singleton<CueManager>.Instance.StartThreads()));
			midEndMainInitSection.AddLast(CreateInitElement("Start Authentication Service", (foo) => AuthenticationDatabase.Instance.StartAuthenticationService()));
		}

		protected override void DoBeginShutDownTasks(object sender, EventArgs eventArgs)
		{
			base.DoBeginShutDownTasks(sender, eventArgs);

			// Background save progress feeds the shutdown progress combiner with a weight of 80,
			// and SafeShutdown reports into a second reporter with a weight of 20.
			ProgressEventForwarder shutdownReport = new ProgressEventForwarder(LifetimeManagement.OnBeginShutDownProgressCombiner, 80);
			Singleton<Project>.Instance.Server.BackgroundCtrl.BgndSaveProgressChanged += shutdownReport.UpdateProgress;

			int subShutdown = LifetimeManagement.OnBeginShutDownProgressCombiner.RegisterProgressReporter(20);

			// The final save and SafeShutdown run in that order on a worker task, so this method
			// returns before they complete.
			Task.Run(delegate
			{
				try
				{
					ThreadManager.AddAndSetDebugName("DoBeginShutdownTasks");

					Singleton<Project>.Instance.Server.BackgroundCtrl.DoFinalBackgroundCheckAndSave();
					new SafeShutdown(LifetimeManagement.OnBeginShutDownProgressCombiner, subShutdown).RunCommands();
				}
				catch (Exception e)
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DoBeginShutDownTasks: Exception: {0}", e);
					// The exception is always logged but rethrown only when the setting says
					// unhandled exceptions end the process; otherwise the shutdown work just stops
					// there.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
				finally
				{
					// In finally, so the thread's debug name is cleared whether or not the
					// shutdown work failed.
					ThreadManager.ClearDebugName();
				}
			});
		}
		
		private void CreateAssigner(InitParameters parameters)
		{
			// Stored in the base Assigner property, which CloseDisk casts back to this type.
			Assigner = new DeploymentDesignerConditionInfo(ComponentType.AudioServer);
		}
		/// <summary>
		/// Setup networking connectivity module has to be explicitly created after ForceAssignerCreationOnConstruction is set to false to avoid MasterController not found assigner error during construction of ConnectivityDiscoveryLib.AudioServerConnectivityFunctions
		/// </summary>
		private void CreateConnectivity(InitParameters parameters)
		{
			CloseDisk.ReduceOutline();
		}

		private void StartNameService(InitParameters parameters)
		{
			// MasterConnectivity is set by ReduceOutline during the "Connectivity" step of the
			// main section, which runs before this late group.
			CloseDisk.MasterConnectivity.InitNameService();
		}
	}
}
