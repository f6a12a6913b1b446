using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik
{
    internal class CurrentDrives
    {
        private const string SystemDriveLabel = "SYS";

        private const string HardDiskPrefix = "HD";

        private const string DefaultPrefix = "DSK";

        /// <summary>
        /// Set by FindSystemDrives; until then it is null and SystemDriveName, and with it
        /// MakeUserName, throws.
        /// </summary>
        private DriveInfo systemDrive;

        private DriveInfo workspaceDrive;

        /// <summary>
        /// Keyed by GetDriveKey, so "c:\" and "C:\" share one entry. Entries are only added or
        /// updated, never removed, so a drive that disappears keeps its entry and user name with
        /// IsAvailable false.
        /// </summary>
        private readonly Dictionary<string, DriveStatusInfo> drives = new Dictionary<string, DriveStatusInfo>();

        /// <summary>
        /// Guards every read and write of drives. Lock is reentrant, so Refresh can call
        /// MarkAllUnavailable while already holding it.
        /// </summary>
        private readonly object syncRoot = new object();

        public CurrentDrives()
        {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CurrentDrives");

        public string SystemDriveName
        {
            get
            {
                return systemDrive.Name;
            }
        }

        public string WorkspaceDriveName
        {
            get
            {
                return workspaceDrive.Name;
            }
        }

        /// <summary>
        /// Must run before Refresh or GetUserName, because the name properties and MakeUserName
        /// read systemDrive and workspaceDrive.
        /// </summary>
        public void FindSystemDrives() //Computer shall have a local C drive
        {
            DriveInfo[] ds = DriveInfo.GetDrives();
            int w = Array.FindIndex( ds, d => d.Name == "C:\\" );
            if ( w >= 0 )
            {
                systemDrive = ds[ w ];
                if ( ProcessUtil.IsOnAConsole )
                {
                    // The workspace is taken as the first fixed drive GetDrives lists after C:; if
                    // there is none, C: itself is used.
                    workspaceDrive = ds.Skip( w + 1 ).FirstOrDefault( d => d.DriveType == DriveType.Fixed ) ?? systemDrive; //Assume there is a second local drive...
                }
                else
                {
                    // Off the console, C: is also the workspace, so MakeUserName names it "HD"
                    // rather than "SYS".
                    workspaceDrive = systemDrive;
                }
                return;
            }
            trace.TraceEvent( TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!" );
            // No C: drive is treated as fatal: the error is traced at Critical level and the
            // caller gets the exception.
            throw new InvalidOperationException( "Cannot find C: disk drive!" );
        }

        public void MarkAllUnavailable() //Mark all drives as NOT available before update
        {
            lock ( syncRoot )
            {
                foreach ( var pair in drives )
                {
                    pair.Value.IsAvailable = false;
                }
            }
        }

        /// <summary>
        /// Clearing availability first means any recorded drive that GetDrives no longer lists
        /// stays unavailable, while listed drives get fresh values.
        /// </summary>
        public void Refresh()
        {
            lock ( syncRoot )
            {
                MarkAllUnavailable();
                foreach ( DriveInfo s in DriveInfo.GetDrives() )
                {
                    // UpdateDrive catches its own exceptions, so one failing drive does not stop
                    // the rest of the loop.
                    UpdateDrive( s );
                }
            }
        }

        public string GetUserName( string driveName )
        {
            lock ( syncRoot )
            {
                DriveStatusInfo w;
                // GetDriveKey throws on a name shorter than two characters.
                if ( drives.TryGetValue( GetDriveKey( driveName ), out w ) )
                {
                    return w.UserName;
                }
            }
            // An unknown drive name yields the generic "DSK" label rather than null.
            return DefaultPrefix;
        }
        public List<DriveStatusInfo> GetAvailableDrives()
        {
            lock ( syncRoot )
            {
                // Availability is recomputed here rather than trusted from the last Refresh, since
                // a drive's readiness can change in between; the returned list is a new copy.
                drives.Values.ForEach( s => UpdateAvailability( s ) );
                return drives.Values.Where( w => w.IsAvailable ).ToList();
            }
        }

        private void UpdateDrive( DriveInfo drive )
        {
            try
            {
                // The check skips building the message, and reading drive.IsReady, when
                // Information tracing is off.
                if (trace.Switch.ShouldTrace( TraceEventType.Information ) )
                {
                    trace.TraceEvent( TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}",
                        drive.DriveType, drive.Name, drive.IsReady );
                }

                string i = GetDriveKey( drive.Name );
                if ( drives.ContainsKey( i ) )
                {
                    // An existing entry keeps its original UserName; only the DriveInfo and
                    // availability change.
                    drives[ i ].SystemDriveInfo = drive;
                    drives[ i ].IsAvailable = IsDriveUsable( drive );
                    trace.TraceEvent( TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}",
                        drives[ i ].SystemDriveInfo.Name, drives[ i ].UserName, drives[ i ].IsAvailable );
                }
                else
                {
                    DriveStatusInfo s = new DriveStatusInfo( drive );
                    // The name is made before the entry is stored, so CountDrivesOfType does not
                    // count the new drive itself.
                    s.UserName = MakeUserName( drive );
                    s.IsAvailable = IsDriveUsable( drive );
                    drives[ i ] = s;
                    trace.TraceEvent( TraceEventType.Information, 0, "UpdateDrive added {0} {1}", s.SystemDriveInfo.Name, s.UserName );
                }
            }
            catch ( Exception g )
            {
                trace.TraceEvent( TraceEventType.Error, 0, "UpdateDrive threw {0}", g );
            }
        }

        private string GetPrefix( System.IO.DriveType driveType )
        {
            switch ( driveType )
            {
                case System.IO.DriveType.Fixed: return HardDiskPrefix;
                case System.IO.DriveType.Network: return "NET";
                case System.IO.DriveType.Removable: return "USB";
                case System.IO.DriveType.CDRom: return "CD";
                // Any other type, such as Unknown, Ram or NoRootDirectory, falls back to "DSK".
                default: return DefaultPrefix;
            }
        }

        private string MakeUserName( DriveInfo drive )
        {
            // Example: with two fixed drives already recorded, a third fixed drive that is neither
            // system nor workspace is named "HD3"; the first removable one is "USB1".
            int n = CountDrivesOfType( drive.DriveType ) + 1;
            if ( drive.DriveType == DriveType.Fixed )
            {
                // On the console, C: is matched before the workspace test, so when the workspace
                // fell back to C: it is still named "SYS".
                if ( ProcessUtil.IsOnAConsole && drive.Name == SystemDriveName )
                {
                    return SystemDriveLabel;
                }
                if ( drive.Name == WorkspaceDriveName )
                {
                    return HardDiskPrefix;
                }
                return HardDiskPrefix + n;
            }
            return GetPrefix( drive.DriveType ) + n;
        }

        private int CountDrivesOfType( DriveType driveType )
        {
            return drives.Values.Count( s => s.AddedDriveType == driveType );
        }

        private bool IsDriveUsable( DriveInfo drive )
        {
            try
            {
                // Removable and network drives are always candidates, and fixed drives only under
                // the rules below; every candidate must also be ready.
                bool NeedPLC = drive.DriveType == DriveType.Removable;
                bool NeedID;

                if ( ProcessUtil.IsOnAConsole )
                {
                    NeedID = drive.DriveType == DriveType.Fixed && drive.Name == workspaceDrive.Name; //Do not set C: as Workspace on console since we never write to it
                }
                else
                {
                    // Off the console, any fixed drive whose root directory is not read-only
                    // qualifies.
                    NeedID = drive.DriveType == DriveType.Fixed && ( drive.RootDirectory.Attributes & FileAttributes.ReadOnly ) == 0;
                }
                bool NeedFormatDrive = drive.DriveType == DriveType.Network;
                return ( NeedPLC || NeedID || NeedFormatDrive ) && drive.IsReady;
            }
            catch ( Exception )
            {
                // A drive that throws while being probed, for example through RootDirectory or
                // IsReady, counts as unusable.
                return false;
            }
        }

        private string GetDriveKey(string driveName)
        {
            // Example: "d:\" gives "D:".
            return driveName.Substring(0, 2).ToUpperInvariant();
        }

        private void UpdateAvailability(DriveStatusInfo status)
        {
            status.IsAvailable = IsDriveUsable(status.SystemDriveInfo);
        }
    }
} //namespace
