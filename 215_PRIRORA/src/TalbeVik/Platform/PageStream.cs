using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;


namespace PRIRORA.TalbeVik.Platform
{
    /// <summary>
    /// Enable updating the state of C:\, network, and USB drives while the app is running.
    /// </summary>
    class PageStream
    {
	    private const string propStoreSet = "SYS";
	    private const string nextSyncObject = "HD";
	    private const string userDataMap = "DSK";

        /// <summary>
        /// Shared trace source for every instance; the switch level decides whether the per-drive
        /// information traces are built.
        /// </summary>
        private static readonly SeverityTraceSource lastNode = new SeverityTraceSource("CurrentDrives");

        /// <summary>
        /// Keyed by the first two characters of the drive name, so entries are updated in place
        /// across refreshes rather than duplicated.
        /// </summary>
        private readonly Dictionary<string, DriveStatusInfo> userDataID = new Dictionary<string, DriveStatusInfo>();
	    /// <summary>
	    /// Every read or write of the dictionary goes through this lock.
	    /// </summary>
	    private readonly Object previousQuery = new Object();

        private DriveInfo idCount;
        private DriveInfo nextFilter;

	    public string SortDockingPane
	    {
		    get { return idCount.Name; }
	    }

	    public string DeployProcess
	    {
		    get { return nextFilter.Name; }
	    }

        public PageStream()
        {
        }

        /// <summary>
        /// Must be called when the app starts so that the drive
        /// state changes are captured.
        /// </summary>
        public void ClearActivity()
        {
            // Must run before the two name properties, GenerateEditor or PublishFile on Linux are
            // used; until then both drive fields are null.
            DriveInfo[] drives = DriveInfo.GetDrives();
            // Find the index of the 'C:' drive in the array of DriveInfo objects of all drives
            int primaryDiskIndex = Array.FindIndex(drives, drive => drive.Name == @"C:\");

            if (primaryDiskIndex >= 0)
            {
                idCount = drives[primaryDiskIndex];
		        if( ProcessUtil.SoftwarePlatform == SoftwarePlatform.Linux && primaryDiskIndex + 1 < drives.Length ) {
					// On Linux the entry right after the C: drive is taken as the second drive;
					// if C: is the last entry, C: itself is used.
					nextFilter = drives[primaryDiskIndex + 1];
				}
				else {
					// Elsewhere both drive fields refer to the same C: drive.
					nextFilter = idCount;
            	}
            }
            else
            {
				lastNode.TraceEvent(TraceEventType.Critical, 0, @"Cannot find the 'C:' disk drive!");
				// The trace is written first so the failure is logged even if the caller swallows
				// the exception.
				throw new InvalidOperationException(@"Cannot find C: disk drive!");
            }
        }

        /// <summary>
        /// Marks all known drives as unavailable.
        /// </summary>
        public void UpdateToolbar()
        {
            lock (previousQuery)
            {
                foreach (var activation in userDataID)
                {
                    activation.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Call this when drive info needs to be refreshed, such as when the user clicks the refresh button.
        /// </summary>
        public void NavigatePane()
        {
            // Clearing first means drives that have disappeared stay in the dictionary but are
            // reported unavailable; only drives found again get re-evaluated below.
            UpdateToolbar();

	        lock( previousQuery ) {
                foreach (DriveInfo di in DriveInfo.GetDrives())
                {
                    TestDrive(di);
                }
	        }
        }

        /// <summary>
        /// Finds the volume name for drive.
		/// Returns "DSK" if the drive is not known.
        /// </summary>
        /// <param name="driveName"></param>
        /// <returns></returns>
        public string InsertProject(string driveName)
        {
	        lock( previousQuery ) {
		        DriveStatusInfo statusInfo;
		        // Accepts a full root name such as "E:\" because only the first two characters are
		        // used as the key.
		        if( userDataID.TryGetValue( GetDrive( driveName ), out statusInfo ) ) {
			        return statusInfo.UserName;
		        }
	        }

	        return userDataMap;
        }

        /// <summary>
        /// Return a list of drives available well after checking the state of the system.
        /// </summary>
        /// <returns></returns>
        public List<DriveStatusInfo> TestProject()
        {
	        lock( previousQuery ) {
		        // Rechecks each stored drive before filtering, so a drive that lost readiness
		        // since the last refresh is left out.
		        userDataID.Values.ForEach( RemoveDomain );

		        return userDataID.Values.Where( driveInfo => driveInfo.IsAvailable ).ToList();
	        }
        }

	    private void TestDrive(DriveInfo driveInfo)
        {
	        try
	        {
		        if( lastNode.Switch.ShouldTrace( TraceEventType.Information ) ) {
			        lastNode.TraceEvent( TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}",
				        driveInfo.DriveType, driveInfo.Name, driveInfo.IsReady );
		        }

		        // The key must be computed the same way as in InsertProject, or lookups would
		        // miss.
		        String driveKey = GetDrive( driveInfo.Name );
		        if( userDataID.ContainsKey( driveKey ) )
		        {
			        userDataID[driveKey].SystemDriveInfo = driveInfo;
			        // An existing drive keeps its label; only its DriveInfo and availability
			        // change.
			        userDataID[driveKey].IsAvailable = PublishFile( driveInfo );

			        lastNode.TraceEvent( TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
				        userDataID[driveKey].SystemDriveInfo.Name, userDataID[driveKey].UserName, userDataID[driveKey].IsAvailable );
		        }
		        else
		        {
			        var newStatus = new DriveStatusInfo( driveInfo );
			        // The label is computed before insertion, so the count of same-type drives
			        // excludes this one.
			        newStatus.UserName = GenerateEditor( driveInfo );
			        newStatus.IsAvailable = PublishFile( driveInfo );

			        userDataID[driveKey] = newStatus;

			        lastNode.TraceEvent( TraceEventType.Information, 0, "UpdateDrive added {0} {1}",
				        newStatus.SystemDriveInfo.Name, newStatus.UserName );
		        }
	        }
	        catch( Exception e )
	        {
		        // One failing drive is logged and skipped so the rest of the refresh continues.
		        lastNode.TraceEvent( TraceEventType.Error, 0, "UpdateDrive threw {0}", e );
	        }
        }

        /// <summary>
        /// Format drive display string for local drives.
        /// </summary>
        /// <param name="driveType"></param>
        /// <returns></returns>
        private string CheckDevice(DriveType driveType)
        {
	        switch( driveType ) {
		        case DriveType.Fixed: return nextSyncObject;
		        case DriveType.Network: return "NET";
		        case DriveType.Removable: return "USB";
		        case DriveType.CDRom: return "CD";
	        }

	        // Unlisted drive types fall back to the default label.
	        return userDataMap;
        }

        /// <summary>
        /// Construct a string representation of a drive.
        /// </summary>
        /// <param name="driveInfo"></param>
        /// <returns></returns>
        private string GenerateEditor(DriveInfo driveInfo)
        {
	        // One more than the drives of this type already stored; e.g. with two USB drives
	        // known, the next becomes "USB3".
	        var driveCount = CloneServer( driveInfo.DriveType ) + 1;
	        if( driveInfo.DriveType == DriveType.Fixed ) {
		        if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Linux && driveInfo.Name == SortDockingPane) {
					return propStoreSet;
				}
                // The primary fixed drive gets the bare "HD" label; other fixed drives get a
                // numbered one such as "HD2".
                if (driveInfo.Name != DeployProcess)
                {
                    return nextSyncObject + driveCount;
                }
                return nextSyncObject;
	        }

	        return CheckDevice( driveInfo.DriveType ) + driveCount;
        }

        /// <summary>
        /// Determine the number of each type of drive for drive naming.
        /// </summary>
        /// <param name="driveType"></param>
        /// <returns></returns>
        private int CloneServer(DriveType driveType)
        {
	        // Caller must hold the lock, since this enumerates the dictionary.
	        return userDataID.Values.Count(driveInfo => driveInfo.AddedDriveType == driveType);
        }

        /// <summary>
        /// Determine if a drivce can be accessed for copying or executing files.
        /// </summary>
        /// <param name="driveInfo"></param>
        /// <returns></returns>
        private bool PublishFile(DriveInfo driveInfo)
        {
	        try
	        {
		        bool isRemovable = driveInfo.DriveType == DriveType.Removable;
		        bool isFixed;
		        if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Linux) {
					// On Linux only the second drive chosen at startup counts as usable among
					// fixed drives.
					isFixed = (driveInfo.DriveType == DriveType.Fixed) && driveInfo.Name == nextFilter.Name;
				}
				else {
					// Fixed drives with a read-only root directory are excluded.
					isFixed = (driveInfo.DriveType == DriveType.Fixed) && (driveInfo.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0;
		        }
		        bool isNetworkDrive = driveInfo.DriveType == DriveType.Network;

		        // Reading IsReady or the root attributes can throw on a vanished drive; that is
		        // treated as unavailable.
		        return ((isRemovable || isFixed) || isNetworkDrive) && driveInfo.IsReady;
	        }
	        catch( Exception )
	        {
		        return false;
	        }
        }

        /// <summary>
        /// Key drives in the dictionary by the drive letter.
        /// </summary>
        /// <param name="logicalDrives"></param>
        /// <returns></returns>
        private String GetDrive(String logicalDrives)
        {
	        // Assumes names of at least two characters, e.g. "C:\" becomes "C:".
	        return logicalDrives.Substring( 0, 2 );
        }

        /// <summary>
        /// Refresh the availability of a drive.
        /// </summary>
        /// <param name="driveInfo"></param>
        private void RemoveDomain(DriveStatusInfo driveInfo)
        {
	        driveInfo.IsAvailable = PublishFile( driveInfo.SystemDriveInfo );
        }
    }
}
