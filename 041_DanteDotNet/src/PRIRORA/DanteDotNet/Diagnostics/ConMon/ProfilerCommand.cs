/*
 * Implements PROFiler, which prints the client profiler's tardy work records on demand. It also
 * traces those records automatically. Once the client is ready it listens for state changes, and
 * on each change it hands any tardy records to a background task that formats them and logs a
 * warning.
 */
using PRIRORA.CmdInterp;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[Export(typeof(Command))]
	internal sealed class ProfilerCommand : Command
	{
		public ProfilerCommand()
		{
		}

		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("PROFiler",
					"Prints tardy ConMon client activity.",
					Execute, new Argument[0]);
			}
		}

		private void Execute(UserArgumentValues args)
		{
			ProfileDataPrinter.Print(Client.Profiler.TardyWork);
		}

		protected override void HandleClientReady()
		{
			base.HandleClientReady();
			// The handler is subscribed only after the base handling has run. From then on, every
			// state change calls TraceTardyClientWork.
			Client.StateChanged += HandleClientStateChanged;
		}

		private void TraceTardyClientWork()
		{
			Profiler profiler;

			profiler = Client.Profiler;
			// With no profiler, or with no records below, there is nothing to report, so no task
			// is started.
			if (profiler == null)
			{
				return;
			}

			TimedWorkRecord[] records = profiler.TardyWork;

			if (records.Length == 0)
			{
				return;
			}

			Task.Factory.StartNew(() => TraceTardyWork(records));
		}

		private void TraceTardyWork(TimedWorkRecord[] records)
		{
			SolteRen.ConMon.Client client = Client;
			try
			{
				// The debug name is set for this worker thread and cleared in the finally block,
				// whether formatting succeeds or throws.
				ThreadManager.AddAndSetDebugName("DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");
				string report = ProfileDataPrinter.Format(records);
				SolteRen.ConMon.Client.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} has {1} records of tardy work:\n{2}",
					client.Name, records.Length, report);
			}
			catch (Exception x)
			{
				SolteRen.ConMon.Client.Trace.TraceEvent(TraceEventType.Error, 0, "TraceTardyClientWork: Exception: {0}", x);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private void HandleClientStateChanged(object sender, EventArgs e)
		{
			TraceTardyClientWork();
		}
	}
}
