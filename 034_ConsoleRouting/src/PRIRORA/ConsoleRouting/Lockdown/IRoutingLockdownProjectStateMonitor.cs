/*
 * Reports whether a project load or clear is currently in progress.
 */
namespace PRIRORA.ConsoleRouting.Lockdown
{
  public interface IRoutingLockdownProjectStateMonitor
  {
    bool IsLoadOrClearInProgress { get; }
  }
}
