/*
 * Builds the DISPatcher command level, with every profiling command bound to the given profiler,
 * and registers it with the singleton interpreter. The auto-reset command uses the profiler's own
 * AutoResetter, so it changes that profiler's reset schedule.
 */
using PRIRORA.Diagnostics.DispatcherWork;
using PRIRORA.UtilsLib;
using PRIRORA.Diagnostics;

namespace PRIRORA.Diagnostics.DispatcherWork.Commands
{
public static class DispatcherProfilingCommands
{
    public static void Build(DispatcherProfiler profiler)
    {
      var dispatcherLevel = new PRIRORA.CmdInterp.CmdLevel("DISPatcher", "Dispatcher profiling commands");
      dispatcherLevel.AddCmd(new StartCmdGroup(profiler).Cmd)
                     .AddCmd(new StopCmdGroup(profiler).Cmd)
                     .AddCmd(new StatusCmdGroup(profiler).Cmd)
                     .AddCmd(new ResetCmdGroup(profiler).Cmd)
                     .AddCmd(new MethodsCmdGroup(profiler).Cmd)
                     .AddCmd(new MonitorCmdGroup(profiler).Cmd)
                     .AddCmd(new CallsCommand(profiler).Cmd)
                     .AddCmd(new LaggyCommand(profiler).Cmd)
                     .AddCmd(new AutoResetCommandContext(profiler.AutoResetter).Cmd)
                     ;
      // The level is registered only after all of its commands have been added.
      Singleton<PRIRORA.CmdInterp.Interp>.Instance.AddCmd(dispatcherLevel);
    }
}
}
