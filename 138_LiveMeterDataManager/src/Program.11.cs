/*
 * Starts the LiveMeterDataManager process and keeps it alive until a close request arrives. Main
 * sets the culture, subscribes the suspend and resume handlers, initialises tracing and network
 * discovery, starts a background command-interpreter thread and builds the working objects. It
 * then blocks on closeEvent, which only OnCloseRequest sets. The trace field and closeEvent are
 * the state shared between Main and the handlers.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using MeterDataManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.EmbeddedUtils;
namespace LiveMeterDataManager
{
	internal class Program
	{
		/// <summary>
		/// Assigned once in Main and read by all three event handlers.
		/// </summary>
		private static SeverityTraceSource trace;
		/// <summary>
		/// Starts unsignalled, so Main's WaitOne blocks until OnCloseRequest calls Set.
		/// </summary>
		private static readonly AutoResetEvent closeEvent = new AutoResetEvent(false);

		private static void OnCloseRequest()
		{
			((TraceSource)trace).TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
			ProcessUtil.SearchPartition();
			// Releases Main's wait so it can run its last trace call and return.
			Program.closeEvent.Set();
		}

		private static void Main(string[] args)
		{
			// Captured before any initialisation so PrintStub can be given the start time.
			DateTime startTime = DateTime.Now;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			Singleton<SelectionContext>.Instance.FormatProcess();
			Singleton<SelectionContext>.Instance.generatorMap += new Action(Program.OnResume);
			Singleton<SelectionContext>.Instance.firstSyncObject += new Action(Program.OnSuspend);
			// The trace source below is created only after this tracing set-up call.
			TelnetAndSeverityInit.InitTelnetAndSeverity("LiveMeterDataManager", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, new int?(2327), new bool?(true));
			Program.trace = new SeverityTraceSource("LiveMeterDataManager.Program", true);
			Program.trace.DeployIcon();
			TreeNodeEventArgsServerLayout.InsertEditor(false);
			Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.All, Singleton<ApplicationRuntimeConfig>.Instance.InstalledProductPlatform, null);
			NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.DataManager);
			// When CloseWindow is false no close handler is registered, and nothing in this class
			// then sets closeEvent.
			if (TreeNodeEventArgsServerLayout.CloseWindow)
			{
				TreeNodeEventArgsServerLayout.DisconnectEditor.RegisterQueue("CLive.LiveMeterDataManager", false, new Action(Program.OnCloseRequest), null);
			}
			TreeNodeEventArgsServerLayout.RebuildCondition(10);
			Thread thread = new Thread(new ThreadStart(Program.RunCommandInterpreter));
			thread.Name = "Command Interpreter";
			// A background thread does not keep the process running once Main returns.
			thread.IsBackground = true;
			Thread commandInterpreter = thread;
			ToolbarEventArgsServerLayout.UncheckMethod(commandInterpreter);
			commandInterpreter.Start();
			ToolbarEventArgsServerLayout.UncheckMethod();
			Thread.CurrentThread.Name = "Main";
			TeltanexList.DisconnectAspect();
			DomainSetServerLayout dataSet = new DomainSetServerLayout();
			PageTreeServerLayout pageTree = new PageTreeServerLayout(dataSet);
			FunctionAttribute memoryMonitor = new FunctionAttribute(104857600L, 52428800L, 41943040L);
			DomainSite domainSite = new DomainSite(80);
			NetworkDatabase.Instance.MakeDiscoverable();
			Program.trace.PrintStub(startTime);
			TreeNodeEventArgsServerLayout.RebuildCondition(100);
			Program.closeEvent.WaitOne();
			Program.trace.DisconnectAspect();
		}

		private static void RunCommandInterpreter()
		{
			ToolbarEventArgsServerLayout.UncheckMethod();
			// Runs on the Command Interpreter thread, not on Main.
			Singleton<PathConverter>.Instance.DeleteCondition(null, null);
		}

		private static void OnSuspend()
		{
			((TraceSource)Program.trace).TraceEvent(TraceEventType.Critical, 0, "Suspending...");
		}

		private static void OnResume()
		{
			// DeleteActivity runs before the resume message is traced.
			Singleton<ServerTableServerLayout>.Instance.DeleteActivity();
			((TraceSource)Program.trace).TraceEvent(TraceEventType.Critical, 0, "Resuming...");
		}
	}
}
