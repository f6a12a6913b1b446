using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.EmbeddedUtils;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
	public class DeviceSiteBuilderType : Application
	{
		public delegate void LineBuilderType();

		private static StubFactoryBuilderType s_mainWindow;

		private static SeverityTraceSource s_trace;

		private static DateTime s_startTime;

		private bool contentLoaded;

		public static event LineBuilderType OnMakeInitialAssignments;

		public DeviceSiteBuilderType()
		{
		}

		private void AppStartup(object sender, StartupEventArgs e)
		{
			s_startTime = DateTime.Now;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			LifetimeManagement.InformBeginInit();
			LifetimeManagement.OnResume += DoResumeTasks;
			LifetimeManagement.OnShutDown += DoShutDownTasks;
			Singleton<EmbeddedConfig>.Instance.Init();
			if (!SystemStartSequencerClient.IsStartedUsingSss)
			{
				Singleton<SeveritySetter>.Instance.ArchiveLogs();
			}

			MeterSettings.METER_UPDATE_MS = 10.0;
			TelnetAndSeverityInit.InitTelnetAndSeverity("MetersDisplay", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2326, false);
			s_trace = new SeverityTraceSource("MetersDisplay.App", isBeginCalled: true);
			s_trace.Begin();
			s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");
			SystemStartSequencerClient.RegisterForUnhandledExceptions(true);
			Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.Primary, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);

			NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.FocusMeterDisplay);
			Thread thread = new Thread(RunCommandInterpreter)
			{
				Name = "Command Interpreter", 
				IsBackground = true
			};
			thread.Start();
			ThreadManager.Add(thread);
			ThreadManager.Add();
			Thread.CurrentThread.Name = "Main";
			ListThreads.AddCommands();

			NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.MainSystem, NetworkComponentType.Device);
			NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Device);
			AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
			new MemorySerializerBuilderType();
			Singleton<MultiTouchHandler>.Instance.Init();
			RalneRenInit.Init(RalneRenInitFlags.IncludeTracing | RalneRenInitFlags.IncludeFramework | RalneRenInitFlags.IncludeAssignerGroups);
			Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.EthernetMonitor_TCP);
			LayerManager.Flags = LayerManagerFlags.IsMissingMultiTouchSource | LayerManagerFlags.ScreenFlickerElimination | LayerManagerFlags.MinimiseOnDevice;
			Singleton<LayerManager>.Instance.EnsureCreation();
			if (SystemStartSequencerClient.IsStartedUsingSss)
			{
				SystemStartSequencerClient.Instance.Load("CLive.MetersDisplay", true, OnSssClose, OnSssBeginClose);
			}

			SystemStartSequencerClient.SendStartProgressIfStartedBySss(20);
			Singleton<MeterSettings>.Instance.CreateAssignerControls();
			DriveEventArgsBuilderType.SplitReference();
			long timestamp = Stopwatch.GetTimestamp();
			s_trace.TraceEvent(TraceEventType.Information, 0, "Begin meters display loading.");
			s_mainWindow = new StubFactoryBuilderType();
			s_mainWindow.ContentRendered += MakeInitialAssignments;
			Application.Current.MainWindow = s_mainWindow;
			s_mainWindow.Show();
			s_trace.TraceEvent(TraceEventType.Information, 0, "Meters display loading took {0} seconds.", (double)(Stopwatch.GetTimestamp() - timestamp) / Stopwatch.Frequency);
			SystemStartSequencerClient.SendStartProgressIfStartedBySss(80);
			LifetimeManagement.InformEndInit();
			IniFileManager.SaveIniFiles();
			new ThreadTest(80);

			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			new GarbageTest(350L * 1024L * 1024L, 300L * 1024L * 1024L, 250L * 1024L * 1024L);
			
			NetworkDatabase.Instance.MakeDiscoverable();
			s_trace.StatupComplete(s_startTime);
			SystemStartSequencerClient.SendStartProgressIfStartedBySss(100);
		}

		private void MakeInitialAssignments(object sender, EventArgs e)
		{
			LineBuilderType lineBuilderType = OnMakeInitialAssignments;
			if (lineBuilderType != null)
			{
				lineBuilderType();
			}

			s_mainWindow.ContentRendered -= MakeInitialAssignments;
		}

		private void RunCommandInterpreter()
		{
			ThreadManager.Add();
			Singleton<Interp>.Instance.CmdInterpLoop(null, null);
		}

		private static void OnSssBeginClose()
		{
			SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");
			LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged += SendCloseProgessToSss;
			LifetimeManagement.InformBeginShuttingDown();
		}

		private static void OnSssClose()
		{
			SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
			LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressChanged -= SendCloseProgessToSss;
			LifetimeManagement.InformShuttingDown();
		}

		private static void SendCloseProgessToSss(object sender, ProgressEventArgs pea)
		{
			SystemStartSequencerClient.SendCloseProgressIfStartedBySss(pea.PercentProgress);
		}

		private void DoResumeTasks(object sender, EventArgs eventArgs)
		{
			if (ProcessUtil.IsOnAConsole)
			{
				Singleton<SeveritySetter>.Instance.ResetLog();
			}

			SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Resuming.");
		}

		private void DoShutDownTasks(object sender, EventArgs e)
		{
			SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Shutting down.");
			base.Dispatcher.BeginInvoke(new Action(Shutdown), DispatcherPriority.Send, null);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void AllocateTemplate()
		{
			if (contentLoaded)
			{
				return;
			}

			contentLoaded = true;
			base.Startup += AppStartup;
			Uri resourceLocator = new Uri("/MetersDisplay;component/app.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[STAThread]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode]
		public static void CheckAction()
		{
			DeviceSiteBuilderType deviceSiteBuilderType = new DeviceSiteBuilderType();
			deviceSiteBuilderType.AllocateTemplate();
			deviceSiteBuilderType.Run();
		}
	}

	internal class MetersDisplayGroupBuilder : GroupBuilder
	{
		public MetersDisplayGroupBuilder()
		{
		}

		protected override void BuildControlGroups()
		{
			BuildMetersDisplayControlGroups();
			BuildMasterMeterDisplayControlGroup();
			BuildFocusMeterDisplayControlGroup();
		}

		protected override void BuildFunctionGroups()
		{
			BuildMetersDisplayFunctionGroups();
			BuildMasterMeterDisplayFunctionGroup();
			BuildFocusMeterDisplayFunctionGroup();
		}

		private void BuildMetersDisplayControlGroups()
		{
			for (int i = 1; i <= 12; i++)
			{
				ControlGroup controlGroup = new ControlGroup("MetersDisplayControls", AssignerRegularity.Path, i);
				controlGroup.AddControl("MetersDisplay.SignalMeter");
				controlGroup.AddControl("MetersDisplay.MeterVisibility");
				controlGroup.AddControl("MetersDisplay.MeterAutoExpand");
				controlGroup.AddControl("MetersDisplay.ChannelBarSelect");
				controlGroup.AddControl("MetersDisplay.ToggleExpansion");
			}
		}

		private void BuildMasterMeterDisplayControlGroup()
		{
			ControlGroup controlGroup = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.MasterPath);
			controlGroup.AddControl("MasterMeterDisplay.SignalMeter");
			controlGroup.AddControl("MasterMeterDisplay.MeterVisibility");
			controlGroup.AddControl("MasterMeterDisplay.MeterAutoExpand");
			controlGroup.AddControl("MasterMeterDisplay.ChannelBarSelect");
			controlGroup.AddControl("MasterMeterDisplay.ToggleExpansion");
		}

		private void BuildFocusMeterDisplayControlGroup()
		{
			ControlGroup controlGroup = new ControlGroup("FocusMeterDisplayControls", AssignerRegularity.MasterPath);
			controlGroup.AddControl("FocusMeterDisplay.SignalMeter");
			controlGroup.AddControl("FocusMeterDisplay.MeterVisibility");
			controlGroup.AddControl("FocusMeterDisplay.MeterAutoExpand");
			controlGroup.AddControl("FocusMeterDisplay.ChannelBarSelect");
			controlGroup.AddControl("FocusMeterDisplay.ToggleExpansion");
		}

		private void BuildMetersDisplayFunctionGroups()
		{
			IEnumerable<AssignerRegularity> allPathRegularities = PathRegularityConfig.AllPathRegularities;
			IEnumerable<FunctionGroupSpecifier> specifiers = allPathRegularities.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity));
			foreach (FunctionGroupSpecifier current in specifiers)
			{
				AddMetersDisplayFunctionGroup(current.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.IsAudioPath(current.Regularity));
			}

			AddMetersDisplayFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Device, 0, 0), false);
		}

		private void AddMetersDisplayFunctionGroup(FunctionGroupId functionGroupId, bool isAudioPath)
		{
			FunctionGroup functionGroup = new FunctionGroup(functionGroupId);
			if (isAudioPath)
			{
				functionGroup.AddFunction("Meter", null, null, null, AssignerFunctionLocation.Console);
				functionGroup.AddFunction(LedOnId);
				functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Device, 0, 0, AssignerFunctionLocation.Meter);
				functionGroup.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Meter);
				functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Device, 0, 0, AssignerFunctionLocation.Meter);
			}
			else
			{
				functionGroup.AddFunction(NoFunctionId);
				functionGroup.AddFunction(LedOffId);
				functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Device, 0, 0, AssignerFunctionLocation.Meter);
				functionGroup.AddFunction(NoFunctionId);
				functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Device, 0, 0, AssignerFunctionLocation.Meter);
			}
		}

		private void BuildMasterMeterDisplayFunctionGroup()
		{
			FunctionGroup functionGroup = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.MasterPath);
			functionGroup.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.Device, 0, 0, "MasterFaderPath").Id);
			functionGroup.AddFunction(LedOnId);
			functionGroup.AddFunction(LedOffId);
			functionGroup.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.MasterPath).Id);
			functionGroup.AddFunction(NoFunctionId);
		}

		private void BuildFocusMeterDisplayFunctionGroup()
		{
			FunctionGroup functionGroup = new FunctionGroup("FocusMeterDisplayFunctions", AssignerRegularity.MasterPath);
			functionGroup.AddFunction(new FocusMeterDisplayFunction("MasterMeter.FocusFaderPath", AssignerRegularity.Device, 0, 0, "FocusFaderPath").Id);
			functionGroup.AddFunction(LedOnId);
			functionGroup.AddFunction(LedOffId);
			functionGroup.AddFunction(new SelectFocusFaderPathFunction("SelectFocusFaderPath", AssignerRegularity.MasterPath).Id);
			functionGroup.AddFunction(NoFunctionId);
		}
	}

	public static class DriveEventArgsBuilderType
	{
		public static void SplitReference()
		{
			new MetersDisplayGroupBuilder().BuildGroups();
		}
	}
}
