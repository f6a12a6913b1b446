/*
 * Base application class that picks the process-wide cryptography provider and hardware and
 * software platform in its static constructor, then adds a "TempestApp.Begin" init section
 * directly after the PriroraApp begin section. That section runs its steps in the order added,
 * with progress reporters at 5, 10 and 15 percent placed between them. The other protected step
 * methods take InitParameters so derived classes can add them as init elements of their own.
 * InitialiseAssigner needs CreateAssigner to be overridden. When the process is started by the
 * system start sequencer, the sequencer's close callbacks drive lifetime-management shutdown, and
 * shutdown progress is sent back to it.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.Telnet;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.TalbeVik.Profiling;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using HardwareInformation = PRIRORA.TalbeVik.HardwareInformation;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Win32;

namespace PRIRORA.TempestAppInit
{
	public class TempestApp : PriroraApp
	{
		#region Members

		/// <summary>
		/// Set only through the Assigner property, which InitialiseAssigner fills from
		/// CreateAssigner.
		/// </summary>
		private Assigner assigner;
		/// <summary>
		/// Nothing in this class assigns this, so it stays null unless a derived class sets
		/// ProjectClient. WaitForProjectClientRestore then logs an error.
		/// </summary>
		private IProjectClient projectClient;
		#endregion // Members

		#region Constructor/Destructor

		/// <summary>
		/// Runs once, before the first use of any static member of this type, so everything that
		/// depends on the crypto provider or platform flags must come after it.
		/// </summary>
		static TempestApp()
		{
			if (UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded)
			{
				Cryptography.SetCryptographyProvider(new RalneRen.Platform.Cryptography.TempestConsoleCryptography());
			}
			else
			{
				Cryptography.SetCryptographyProvider(new TalbeVik.Platform.Cryptography.PcCryptography());
			}

			bool isMeter = (UtilsLib.ProcessUtil.ExecutableName.IndexOf("meterbridge", StringComparison.InvariantCultureIgnoreCase) >= 0);

			UtilsLib.ProcessUtil.SetHardwarePlatform(UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded
				? isMeter
					? HardwarePlatform.TempestMeterBridge
					: HardwarePlatform.TempestConsole
				: HardwarePlatform.PC);
			UtilsLib.ProcessUtil.SetSoftwarePlatform(UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded ? SoftwarePlatform.WindowsEmbedded : SoftwarePlatform.Windows);

			ListThreads.Init();
		}

		/// <summary>
		/// Runs the static set-up above (cryptography, platforms) for an application class whose
		/// own static members need it first.
		/// </summary>
		public static void PerformStaticInit()
		{
		}
		#endregion

		#region Properties

		protected Assigner Assigner { get => assigner; set => assigner = value; }

		protected IProjectClient ProjectClient { get => projectClient; set => projectClient = value; }

		/// <summary>
		/// Set only by OnSssBeginClose and never reset, so derived classes can tell a
		/// sequencer-driven shutdown from other shutdowns.
		/// </summary>
		protected bool ShutdownViaSssRequested { get; private set; }

		#endregion

		#region Public Methods

		protected override void ConfigureInitOrder()
		{
			// The base call has to come first, because the insertion below looks up the PriroraApp
			// begin section in the top-level section.
			base.ConfigureInitOrder();

			AddTempestAppBeginInitSection();
		}

		/// <summary>
		/// These four handlers are virtual and are subscribed as method groups, so an override in a
		/// derived class is the handler that lifetime management calls. The base versions only
		/// trace.
		/// </summary>
		protected virtual void DoSuspendTasks(object sender, EventArgs eventArgs)
		{
		  s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(TempestApp)}.{nameof(DoSuspendTasks)}");
		}

		protected virtual void DoResumeTasks(object sender, EventArgs eventArgs)
		{
		  s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(TempestApp)}.{nameof(DoResumeTasks)}");
		}

		protected virtual void DoLockTasks(object sender, EventArgs eventArgs)
		{
		  s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(TempestApp)}.{nameof(DoLockTasks)}");
		}

		protected virtual void DoUnlockTasks(object sender, EventArgs eventArgs)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, $"{nameof(TempestApp)}.{nameof(DoUnlockTasks)}");
		}

		protected InitProgressReporter CreateInitProgressReporter(int progress)
		{
			return new InitProgressReporter(s_trace, progressPercent: progress);
		}

		/// <summary>
		/// The name must match the one given to the section in AddTempestAppBeginInitSection, or
		/// the lookup will not find it.
		/// </summary>
		protected InitSection GetTempestAppBeginInitSection()
		{
			return TopLevelInitSection.GetInitSection("TempestApp.Begin");
		}

		private void AddTempestAppBeginInitSection()
		{
			var tempestBeginInitSection = new InitSection("TempestApp.Begin", false);

			// Log archiving comes before BeginTrace, and sequencer registration comes before the
			// first progress reporter at 5%.
			tempestBeginInitSection.AddLast(CreateInitElement("InitLogFileArchiver", InitLogFileArchiver));
			tempestBeginInitSection.AddLast(CreateInitElement("BeginTrace", BeginTrace));
			tempestBeginInitSection.AddLast(CreateInitElement("RegisterWithSystemStartSequencer", RegisterWithSystemStartSequencer));
			tempestBeginInitSection.AddLast(CreateInitProgressReporter(5));
			tempestBeginInitSection.AddLast(CreateInitElement("DetectNetworkAdapters", DetectNetworkAdapters));
			tempestBeginInitSection.AddLast(CreateInitElement("DisplaySystemInformation", DisplaySystemInformation));
			tempestBeginInitSection.AddLast(CreateInitProgressReporter(10));
			tempestBeginInitSection.AddLast(CreateInitElement("StartNetworkDatabaseDiscovery", StartNetworkDatabaseDiscovery));
			tempestBeginInitSection.AddLast(CreateInitElement("RegisterForSystemTimeChanges", RegisterForSystemTimeChanges));
			tempestBeginInitSection.AddLast(CreateInitProgressReporter(15));

			// Placed directly after the PriroraApp begin section, so that section must already
			// exist in the top-level section.
			TopLevelInitSection.AddAfter(GetPriroraAppBeginInitSection(), tempestBeginInitSection);
		}

		protected override void InformLifetimeManagement(InitParameters parameters)
		{
			// The handlers are subscribed before the base call, so they are already attached by
			// the time the base class informs lifetime management.
			UtilsLib.LifetimeManagement.OnSuspend += DoSuspendTasks;
			UtilsLib.LifetimeManagement.OnResume += DoResumeTasks;
			UtilsLib.LifetimeManagement.OnLock += DoLockTasks;
			UtilsLib.LifetimeManagement.OnUnlock += DoUnlockTasks;

			base.InformLifetimeManagement(parameters: parameters);
		}

		private void InitLogFileArchiver(InitParameters parameters)
		{
			// When started by the sequencer, archiving is skipped here. The severity setter archives
			// the log files of earlier runs itself.
			if (!SystemStartSequencerClient.IsStartedUsingSss) {
				Singleton<SeveritySetter>.Instance.ArchiveLogs();
			}
		}

		private void BeginTrace(InitParameters parameters)
		{
			// The system information string becomes the opening entry of this trace source.
			s_trace.Begin(UtilsLib.ProcessUtil.GetSystemInformationString());
			PriroraAssert.RegisterTraceSource(new SeverityTraceSource("PriroraAssert"));
		}

		private void DetectNetworkAdapters(InitParameters parameters)
		{
			// The detection scope is required and its absence aborts the step. The two flags below
			// are optional, and their results are ignored, so a missing flag goes through as
			// whatever TryGetParameter leaves in the out variable.
			if (!parameters.TryGetParameter(name: "DetectNetworkAdapters.DetectionScope", out DetectionScope scope))
			{
				throw new ArgumentException(message: "Could not get parameter: DetectNetworkAdapters.DetectionScope");
			}
			parameters.TryGetParameter(name: "DetectNetworkAdapters.TryFixAdapterErrorStatusAndRestoreSetting", out bool tryRestoreNetworkStatus);
			parameters.TryGetParameter(name: "DetectNetworkAdapters.SaveAdapterSelectionOnDisk", out bool saveOnDisk);

			Singleton<NetworkAdapters>.Instance.DetectAdapters(scope, tryRestoreNetworkStatus, saveOnDisk);
			// 160's adapter settings read PRIRORA.NetworkUtils' adapters (164), which nothing else detects in this program
			Singleton<PRIRORA.NetworkUtils.NetworkAdapters>.Instance.DetectAdapters((PRIRORA.NetworkUtils.DetectionScope)scope, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform);
		}

		private void DisplaySystemInformation(InitParameters parameters)
		{
			// Nothing is logged unless the parameter exists and is true.
			if (parameters.TryGetParameter(name: "DisplaySystemInformation.Required", out bool required) && required)
			{
				// This is called before any HardwareInformation value is read below.
				HardwareInformation.BuildData();
				s_trace.TraceInformation("OS Description: {0}", RuntimeInformation.OSDescription);
				s_trace.TraceInformation("Framework Description: {0}", RuntimeInformation.FrameworkDescription);
#pragma warning disable IDE0007 // Use implicit type
				FileVersionInfo exeInfo = UtilsLib.ProcessUtil.ExecutableVersionInfo;
#pragma warning restore IDE0007 // Use implicit type

				s_trace.TraceInformation($"Executable Version: ({exeInfo.ProductVersion}, {exeInfo.FileVersion})");
				s_trace.TraceInformation("Execution Mode: {0}", UtilsLib.ProcessUtil.IsInDevelopmentMode ? "Development" : "Retail");
				s_trace.TraceInformation("Platform: ({0}, {1})", UtilsLib.ProcessUtil.IsOnAConsole ? "Console" : "PC", UtilsLib.ProcessUtil.Architecture == UtilsLib.Architecture.Sixtyfour ? "64-bit" : "32-bit");
				s_trace.TraceInformation("Machine Name: " + UtilsLib.ProcessUtil.MachineName);

				s_trace.TraceInformation(HardwareInformation.ProcessorName.ToString());
				s_trace.TraceInformation(HardwareInformation.ProcessorDescription.ToString());
				// The count comes from VideoControllerName alone, so the driver date and version
				// lists are expected to have at least as many entries. The memory and adapter
				// loops below follow the same pattern.
				for (int i = 0; i < HardwareInformation.VideoControllerName.Count; i++)
				{
					s_trace.TraceInformation(HardwareInformation.VideoControllerName[i].ToString());
					s_trace.TraceInformation(HardwareInformation.VideoControllerDriverDate[i].ToString());
					s_trace.TraceInformation(HardwareInformation.VideoControllerDriverVersion[i].ToString());
				}

				if (UtilsLib.ProcessUtil.IsOnAConsole)
				{
					s_trace.TraceInformation(HardwareInformation.ConsoleSerialNumber.ToString());
					s_trace.TraceInformation(HardwareInformation.SsdSerialNumber.ToString());
					s_trace.TraceInformation(HardwareInformation.SsdModel.ToString());
					for (int i = 0; i < HardwareInformation.PhysicalMemoryManufacturer.Count; i++)
					{
						s_trace.TraceInformation(HardwareInformation.PhysicalMemoryManufacturer[i].ToString());
						s_trace.TraceInformation(HardwareInformation.PhysicalMemorySerialNumber[i].ToString());
						s_trace.TraceInformation(HardwareInformation.PhysicalMemoryCapacity[i].ToString());
					}
					for (int i = 0; i < HardwareInformation.NetworkAdapterManufacturer.Count; i++)
					{
						s_trace.TraceInformation(HardwareInformation.NetworkAdapterManufacturer[i].ToString());
						s_trace.TraceInformation(HardwareInformation.NetworkAdapterName[i].ToString());
						s_trace.TraceInformation(HardwareInformation.NetworkAdapterMacAddress[i].ToString());
					}
					s_trace.TraceInformation(HardwareInformation.MotherboardManufacturer.ToString());
					s_trace.TraceInformation(HardwareInformation.MotherboardProduct.ToString());
					s_trace.TraceInformation(HardwareInformation.BiosManufacturer.ToString());
					s_trace.TraceInformation(HardwareInformation.BiosVersion.ToString());
					s_trace.TraceInformation(HardwareInformation.BiosReleaseDate.ToString());
				}
				else // It's a PC, print what is needed to identify it.
				{
					s_trace.TraceInformation($"OS: {UtilsLib.ProcessUtil.OSVersion}");
					for (int i = 0; i < HardwareInformation.PhysicalMemoryManufacturer.Count; i++)
					{
						s_trace.TraceInformation(HardwareInformation.PhysicalMemoryManufacturer[i].ToString());
						s_trace.TraceInformation(HardwareInformation.PhysicalMemoryCapacity[i].ToString());
					}
				}
			}
		}

		private void StartNetworkDatabaseDiscovery(InitParameters parameters)
		{
			// The component type is required, and a missing value throws.
			if (!parameters.TryGetParameter(name: "StartNetworkDatabaseDiscovery.NetworkComponentType", out NetworkComponentType componentType))
			{
				throw new ArgumentException(message: "Could not get parameter: StartNetworkDatabaseDiscovery.NetworkComponentType");
			}

			NetworkDatabase.Instance.StartDiscovering(componentType);
		}

		private static void RegisterForSystemTimeChanges(InitParameters parameters)
		{
			Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(OnSystemTimeChanged);
		}

		private static void OnSystemTimeChanged(object sender, EventArgs e)
		{
			// Clearing these caches makes later time-zone and culture lookups read the system
			// settings again after the clock or time zone changes.
			TimeZoneInfo.ClearCachedData();
			CultureInfo.CurrentCulture.ClearCachedData();
		}

		private void RegisterWithSystemStartSequencer(InitParameters parameters)
		{
			// Outside the sequencer this step does nothing, so the two parameters are only
			// required when the sequencer started the process.
			if (SystemStartSequencerClient.IsStartedUsingSss)
			{
				if (!parameters.TryGetParameter(name: "RegisterWithSystemStartSequencer.AppName", out string appName))
				{
					throw new ArgumentException(message: "Could not get parameter: RegisterWithSystemStartSequencer.AppName");
				}
				if (!parameters.TryGetParameter(name: "RegisterWithSystemStartSequencer.HasGui", out bool gui))
				{
					throw new ArgumentException(message: "Could not get parameter: RegisterWithSystemStartSequencer.HasGui");
				}
				// Registers OnSssClose and OnSssBeginClose as the sequencer's close callbacks.
				SystemStartSequencerClient.Instance.Load(appName, hasGui: gui, OnSssClose, OnSssBeginClose);
			}
		}
		protected void SetSystemTimerResolution(InitParameters parameters)
		{
			// Asks Windows for a 1 ms timer resolution. This step is not part of the Begin
			// section, so a derived class has to add it.
			WindowsTimers.SetWindowsTimerResolution(uMilliseconds: 1);
		}

		private static void RunCmdInterp()
		{
			ThreadManager.Add((string)null);
			Singleton<Interp>.Instance.CmdInterpLoop(Environment.GetCommandLineArgs(), optargs: "-B");
		}

		protected void StartCmdInterp(InitParameters parameters)
		{
			// As a background thread, the interpreter does not keep the process alive once the
			// foreground threads have ended. It is registered with ThreadManager before it starts.
			var cmdInterpThread = new Thread(RunCmdInterp) { Name = "Command Interpreter", IsBackground = true };
			ThreadManager.Add(cmdInterpThread);

			cmdInterpThread.Start();
		}

		protected void AddCommonCommands(InitParameters parameters)
		{
			ListThreads.AddCommands();
			ListQueues.AddCommands();
			ProfilingInit.AddCommands();

			this.AddInitialisationCommands();

			WmiQueryCommands.AddCommands();
			TempestUtils.ProcessUtilCommands.AddCommands();
			ExceptionCommands.AddCommands();

			DotTraceProfiling.AddCommands();
		}

		protected void InitialiseAssigner(InitParameters parameters)
		{
			// The base CreateAssigner throws NotImplementedException, so this step can only be
			// used by a class that overrides it.
			Assigner = CreateAssigner(parameters: parameters);
		}

		protected virtual Assigner CreateAssigner(InitParameters parameters)
		{
			throw new NotImplementedException(message: "This method must be provided by a derived class.");
		}

		protected void EndInitialisation(InitParameters parameters)
		{
			UtilsLib.LifetimeManagement.InformEndInit();
		}

		protected void LoadSpecialBatchFiles(InitParameters parameters)
		{
			// One try block covers both files, so an exception from the general file also skips
			// the specific one. Any failure is traced and initialisation continues.
			try
			{
				string generalBatchFilename = Path.Combine(SystemFilePaths.ConfigFileDir, "BootBatch");
				if (File.Exists(generalBatchFilename))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(LoadSpecialBatchFiles)}: Found general batch file \"{generalBatchFilename}\"");
					Singleton<Interp>.Instance.RunFile(generalBatchFilename);
				}

				// The name is "BootBatch" followed by the text of the network database's component
				// type, for example "BootBatch" + "X" gives "BootBatchX".
				string specificBatchFilename = Path.Combine(SystemFilePaths.ConfigFileDir, "BootBatch" + NetworkDatabase.Instance.ComponentType.ToString());
				if (File.Exists(specificBatchFilename))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(LoadSpecialBatchFiles)}: Found specific batch file \"{specificBatchFilename}\"");
					Singleton<Interp>.Instance.RunFile(specificBatchFilename);
				}
			}
			catch (Exception ex)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(LoadSpecialBatchFiles)}: Error executing batch files: {ex}");
			}
		}

		protected void SaveIniFiles(InitParameters parameters)
		{
			IniFileManager.SaveIniFiles();
		}

		protected void ForceGc2(InitParameters parameters)
		{
			GarbageTest.ForceGc2("TempestApp.Initialisation", true);
		}

		protected void StartThreadTest(InitParameters parameters)
		{
			// Check processor utilisation, see if we are running out of resources.
			var thread = new ThreadTest(startDelaySeconds: 80, true);
			thread.ThreadTestMessageEvent += (sender, eventArgs) => StatusBar.SendMessage(new DebugErrorMsgEventArgs(eventArgs.Message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
			var latencyWatcher = new LatencyWatcher(thread);
		}

		protected void StartGarbageTest(InitParameters parameters)
		{
			// Each threshold falls back to a default when its parameter is missing, instead of
			// throwing as the required parameters above do.
			if (!parameters.TryGetParameter(name: "GarbageTest.MaximumMemoryUse", out long maximumMemoryUse))
			{
				maximumMemoryUse = long.MaxValue;
			}
			if (!parameters.TryGetParameter(name: "GarbageTest.HighMemoryUse", out long highMemoryUse))
			{
				highMemoryUse = long.MaxValue;
			}
			if (!parameters.TryGetParameter(name: "GarbageTest.NormalMemoryUse", out long normalMemoryUse))
			{
				normalMemoryUse = 0L;
			}
			if (!parameters.TryGetParameter(name: "GarbageTest.GcMemoryTraceDelta", out long gcMemoryTraceDelta))
			{
				gcMemoryTraceDelta = 104857600L;
			}
			if (!parameters.TryGetParameter(name: "GarbageTest.PhysicalMemoryTraceDelta", out long physicalMemoryTraceDelta))
			{
				physicalMemoryTraceDelta = 26214400L;
			}

			// Check available memory, see if we are running out of resources
			GarbageTest.GarbageTestMessageCallback += (sender, eventArgs) => StatusBar.SendMessage(new DebugErrorMsgEventArgs(eventArgs.Message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
			var garbageTest = new GarbageTest(maximumMemoryUse, highMemoryUse, normalMemoryUse, physicalMemoryTraceDelta, gcMemoryTraceDelta);
		}

		protected void OpenAssignerService(InitParameters parameters)
		{
			// A null Assigner fails this pattern test as well, so both a missing assigner and one
			// of another type end up in the error trace.
			if (Assigner is ConnectedAssigner assigner)
			{
				assigner.OpenService();
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(OpenAssignerService)} - cannot get Assigner");
			}
		}

		protected void MakeDiscoverable(InitParameters parameters)
		{
			NetworkDatabase.Instance.MakeDiscoverable();
		}

		protected void WaitForAssignerClientsToConnect(InitParameters parameters)
		{
			// A null Assigner is skipped silently. An assigner that is not a ConnectedAssigner is
			// logged as an error, and the wait only happens when the assigner has clients.
			if (Assigner != null)
			{
				if (Assigner is ConnectedAssigner assigner)
				{
					if (assigner.HasClients)
					{
						// The exclusion list is read from this.InitParameters, not from the
						// parameters argument.
						this.InitParameters.TryGetParameter("Assigner.DontWaitForTheseAssignerClients", out List<ServerLocation> dontWaitServerRoles);
						var waitForAssigner = new WaitForAssignerWithProgress(assigner, 86, 95, 90_000, 30_000, dontWaitServerRoles);
						waitForAssigner.WaitWhilstSendingProgressToSssClient();
					}
				}
				else
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(WaitForAssignerClientsToConnect)} - cannot get Assigner");
				}
			}
		}

		protected void WaitForProjectClientRestore(InitParameters parameters)
		{
			// Unlike the assigner wait, a missing project client here is traced as an error.
			if (ProjectClient != null)
			{
				var waitForProjectClient = new WaitForProjectClientLoadWithProgress(ProjectClient, 95, 99);
				waitForProjectClient.WaitWhilstSendingProgressToSssClient();
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(WaitForProjectClientRestore)} - no {nameof(IProjectClient)}");
			}
		}

		protected void InitTelnetAccessControl(InitParameters parameters)
		{
			var accessControl = new TelnetAccessControl(assigner: Assigner);
		}

		protected void InitGroupDebugging(InitParameters parameters)
		{
			// Initialisation happens only when GroupDebugger.Enabled is true.
			if (GroupDebugger.Enabled)
			{
				Singleton<GroupDebugger>.Instance.Initialise();
			}
		}

		private void OnSssBeginClose()
		{
			s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");
			ShutdownViaSssRequested = true;
			// The progress forwarding is subscribed before shutdown begins, so progress reported
			// during the begin-shutdown phase reaches the sequencer.
			UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged += OnBeginShutDownProgressChanged;
			UtilsLib.LifetimeManagement.InformBeginShuttingDown(ShutdownSource.SystemStartSequencer);
		}

		private void OnSssClose()
		{
			s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");

			// The forwarding is detached before the final shutdown notice. Because the handler is
			// a static method, this removes the delegate that OnSssBeginClose added.
			UtilsLib.LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged -= OnBeginShutDownProgressChanged;
			UtilsLib.LifetimeManagement.InformShuttingDown(ShutdownSource.SystemStartSequencer);
		}

		private static void OnBeginShutDownProgressChanged(object sender, ProgressEventArgs e)
		{
			// Forwards each combined begin-shutdown percentage to the sequencer client.
			SystemStartSequencerClient.SendCloseProgressIfStartedBySss(e.PercentProgress);
		}
		#endregion
	}
}
