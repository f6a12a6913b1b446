using PRIRORA.Diagnostics.DispatcherWork;
using PRIRORA.UtilsLib;
using PRIRORA.Diagnostics;

namespace PRIRORA.Diagnostics.DispatcherWork.Commands
{
public static class DispatcherProfilingCommands
{
    /// <summary>
    /// Each context wraps the same profiler; the level is registered globally once per call, so
    /// calling twice adds the level twice.
    /// </summary>
    public static void Build(DispatcherProfiler profiler)
    {
      var dispatcherLevel = new PRIRORA.CmdInterp.CmdLevel("DISPatcher", "Dispatcher profiling commands");
      dispatcherLevel.AddCmd(new ResetCommandContext(profiler).Cmd)
                     .AddCmd(new StatisticsCommandsContext(profiler).Cmd)
                     .AddCmd(new CallOutStatisticsCommandContext(profiler).Cmd)
                     .AddCmd(new DispatcherInfoCommandContext(profiler).Cmd)
                     .AddCmd(new TimersCommandContext(profiler).ViewReference)
                     .AddCmd(new OperationsCommandContext(profiler).Cmd)
                     .AddCmd(new OperationStatisticsCommandContext(profiler).Cmd)
                     .AddCmd(new QueuedSnapshotCommandsContext(profiler).Cmd)
                     .AddCmd(new AutoResetCommandContext(profiler.AutoResetter).Cmd)
                     ;
      // Constructed only for its side effects; the instance is not kept.
      new CommandMonitor(dispatcherLevel, profiler.Dispatcher, 0);
      Singleton<PRIRORA.CmdInterp.Interp>.Instance.AddCmd(dispatcherLevel);
    }
}
}
