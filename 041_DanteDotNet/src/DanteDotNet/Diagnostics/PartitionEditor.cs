/*
 * Provides a console command that prints the tardy-work records from the client's profiler. Once a
 * client is available, it also subscribes to that client's state changes, and each change traces
 * any tardy records as a warning. That tracing runs on a thread-pool task, so the state-change
 * handler returns at once. The report is built and written inside the task under a debug thread
 * name, which is cleared when the task ends.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal sealed class PartitionEditor: Command
  {
    public PartitionEditor()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd("PROFiler", "Prints tardy ConMon client activity.",
          PrintTardyWork);
      }
    }

    void PrintTardyWork(UserArgumentValues args)
    {
      ToolboxAttribute.ExtractControl(Client.Profiler.TardyWork);
    }

    protected override void HandleClientAvailable()
    {
      base.HandleClientAvailable();
      // Attached after the base handling, so the handler is tied to the client that has just
      // become available.
      Client.StateChanged += HandleClientStateChanged;
    }

    void TraceTardyWork()
    {
      var profiler = Client.Profiler;
      if(profiler == null)
        return;
      // The records are read once on the caller's thread. The task uses this same array for both
      // the count and the report, and an empty array starts no task.
      var tardyWork = profiler.TardyWork;
      if(tardyWork.Length == 0)
        return;
      Task.Run(() =>
      {
        try
        {
          ThreadManager.AddAndSetDebugName("DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");
          var report = ToolboxAttribute.EnableQueue(tardyWork);
          Client.Trace.TraceEvent(TraceEventType.Warning, 0,
            "{0} has {1} records of tardy work:\n{2}", Client.Name, tardyWork.Length, report);
        }
        catch(Exception ex)
        {
          Client.Trace.TraceEvent(TraceEventType.Error, 0, "TraceTardyClientWork: Exception: {0}", ex);
          // Rethrows only when the process setting says unhandled exceptions terminate the
          // process; otherwise the exception is logged and swallowed.
          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            throw;
        }
        finally
        {
          ThreadManager.ClearDebugName();
        }
      });
    }

    private void HandleClientStateChanged(object sender, EventArgs e)
    {
      TraceTardyWork();
    }
  }
}
