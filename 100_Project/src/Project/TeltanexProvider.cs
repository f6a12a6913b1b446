using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Updates the status bar when disks are added or removed
    /// </summary>
    internal class TeltanexProvider
    {
        /// <summary>
        /// State ie. whether the disk containing the show file has been removed 
        /// </summary>
        private bool mDiskWithShowHasBeenRemoved;


		/// <summary>
		/// Constructor - simply adds the event listeners for disk added and removed
		/// </summary>
		public TeltanexProvider ()
		{
			// The handlers are never removed, so the disk manager keeps this instance alive for as
			// long as it keeps the handlers.
			FileSystemFuncs.DiskMgr.DiskAddHandler += AttachFile;
			FileSystemFuncs.DiskMgr.DiskRemHandler += ReduceSelection;
		}


		/// <summary>
		/// Reacts to a new disk being mounted. Updates the status bar and clears the flag if the new disk contains the show file 
		/// </summary>
		/// <param name="path">The path where newly appeared disk is mounted</param>
		private void AttachFile (string path)
		{
			var volumeName = FileSystemFuncs.DiskMgr.GetDriveUserName (path);
			var message = "Disk " + volumeName + " has been added";
			
			// The flag is cleared only when the show file is back on the new disk, not when just
			// any disk comes back.
			if (mDiskWithShowHasBeenRemoved)
			{
				// This is a string prefix match on the save path, so a mount path like "E:" also
				// matches a save path that starts with "E:" followed by any text.
				if (Singleton<TreeNodeManager>.Instance.Server.State.SaveStub.StartsWith(path))
				{
					if (File.Exists(Singleton<TreeNodeManager>.Instance.Server.State.SaveStub))
					{
						mDiskWithShowHasBeenRemoved = false;
					}
				}
			}

			const int messageGroup = 15;				
			StatusBar.VectorEditorAspectToken.UncheckAction (new MsgEventArgs(message, messageGroup));
		}


		/// <summary>
		/// Reacts to a disk being unmounted. Updates the status bar.
		/// Also sets a flag if this was the disk with the show that is going away 
		/// </summary>
		/// <param name="path">Mount point path</param>
		private void ReduceSelection (string path)
		{
			var volumeName = FileSystemFuncs.DiskMgr.GetDriveUserName (path);
			var message = "Disk " + volumeName + " has been removed";
			const int messageGroup = 15;				
			StatusBar.VectorEditorAspectToken.UncheckAction (new MsgEventArgs(message, messageGroup));

			// detect "disk with show removed" condition, that's treated differently on next reboot

			if (Singleton<TreeNodeManager>.Instance.Server.State.SaveStub.StartsWith (path))
			{
				// the disk with the show has been removed
				if (mDiskWithShowHasBeenRemoved == false)
				{
					mDiskWithShowHasBeenRemoved = true;
					const string msg = "The disk containing the current show has been removed. The system will not attempt to load any show during next boot.";
					PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
					StatusBar.VectorEditorAspectToken.UncheckAction (new WarningMsgEventArgs (msg, messageGroup));					
				}
			}
		}
	}
}
