/*
 * Watches the disk manager for drives being added or removed and posts a persistent status-bar
 * message for each event. The constructor subscribes both handlers, so messages flow once an
 * instance exists. The two handlers share the showDiskRemoved flag. Removal sets it when the
 * removed drive holds the current project path. Adding a drive clears it only when that project
 * file exists again.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PRIRORA.ProjectLib
{
  class UsbDiskMonitor
  {
    /// <summary>
    /// While true, the project's disk is known to be missing, so the removal warning is not
    /// repeated.
    /// </summary>
    private bool showDiskRemoved = false;                   

    public UsbDiskMonitor()
    {
      FileSystemFuncs.DiskMgr.DiskAddHandler += this.OnDiskAdded;
      FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
    }

    private static readonly PRIRORA.Severity.SeverityTraceSource trace =
        new PRIRORA.Severity.SeverityTraceSource("UsbDiskMon", SourceLevels.Information);
    private void OnDiskAdded(string drive)
    {
      string diskUserName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
      string message = $"Disk {diskUserName} has been added";
      if (showDiskRemoved)
      {
        // A prefix match alone does not prove the show is back; for example, drive "E:\" matches
        // path "E:\shows\a.show", but the file must also exist before the flag clears.
        if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) &&
            File.Exists(Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath))
        {
          showDiskRemoved = false;
        }
      }
      PRIRORA.StatusBarLib.StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Persistent));
    }

    private void OnDiskRemoved(string drive)
    {
      string diskUserName = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
      string message = $"Disk {diskUserName} has been removed";
      PRIRORA.StatusBarLib.StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Persistent));
    
      // The project path starts with the removed drive's root, so the current show lived on it;
      // the flag check limits the warning to the first such removal.
      if (Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath.StartsWith(drive) && 
        !this.showDiskRemoved)
      {
        this.showDiskRemoved = true;
        trace.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
        string warnmsg = "The disk containing the current show has been removed. " +
          "The system will not attempt to load any show if the USB disk is missing during next boot.";
        PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs(warnmsg,
          MsgAssignerArgs.StatusMessageDuration.Persistent));
      }
    }
  }
}
