/*
 * The PROFiler command passes the shared client's tardy work records to DeviceLayout.FindStore.
 * TraceTardyClientWork reads the records once and, if any exist, hands them to a thread-pool task.
 * TraceTardyWork names the thread, builds a report with DeviceLayout.BuildAssistant and traces it
 * as a warning. It always clears the thread name in finally.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal sealed class ProfilerCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
{
	public ProfilerCommand()
	{
	}

	public override PRIRORA.CmdInterp.CmdBase Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd("PROFiler", "Prints tardy ConMon client activity.", PrintTardyWork, Array.Empty<PRIRORA.CmdInterp.Argument>());
		}
	}

	private void PrintTardyWork(PRIRORA.CmdInterp.UserArgumentValues args)
	{
		DeviceLayout.FindStore(DanteAPI.ConMonClient.Profiler.TardyWork);
	}

	private void TraceTardyClientWork()
	{
		Profiler profiler = DanteAPI.ConMonClient.Profiler;
		// The profiler may be null, and in that case nothing is traced.
		if (profiler == null)
		{
			return;
		}
		// The array is read once into a local, so the emptiness check and the task use the same
		// records.
		TimedWorkRecord[] tardyWork = profiler.TardyWork;
		if (tardyWork.Length != 0)
		{
			Task.Run(() => TraceTardyWork(tardyWork));
		}
	}

	private static void TraceTardyWork(TimedWorkRecord[] tardyWork)
	{
		try
		{
			ThreadManager.AddAndSetDebugName("DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");
			string report = DeviceLayout.BuildAssistant(tardyWork);
			SolteRen.ConMon.Client.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} has {1} records of tardy work:\n{2}", DanteAPI.ConMonClient.Name, tardyWork.Length, report);
		}
		catch (Exception ex)
		{
			SolteRen.ConMon.Client.Trace.TraceEvent(TraceEventType.Error, 0, "TraceTardyClientWork: Exception: {0}", ex);
			// An exception is always traced as an error. It is rethrown only when ProcessUtil says
			// unhandled exceptions terminate the process; otherwise it is swallowed.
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
}
}
