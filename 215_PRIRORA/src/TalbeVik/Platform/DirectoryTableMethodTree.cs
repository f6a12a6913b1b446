namespace PRIRORA.TalbeVik.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using global::PRIRORA.Severity;
    using global::PRIRORA.TalbeVik;
    using global::PRIRORA.TalbeVik.Platform.FileSystem;
    using global::PRIRORA.UtilsLib;

    /// <summary>
    /// Keeps one status entry per drive, keyed by the first two characters of the drive name, and
    /// gives each a short label. All access to the table goes through a lock on the private object.
    /// </summary>
    internal class DirectoryTableMethodTree
    {
        /// <summary>
        /// System drive (C:), set by DisableDirectory; the name properties throw until that has
        /// run.
        /// </summary>
        private DriveInfo cancelDisposed;
        /// <summary>
        /// Drive treated as the main HD; on Callisto it is the drive after C: in the GetDrives
        /// order, elsewhere it is C: itself.
        /// </summary>
        private DriveInfo queryPosition;
        private readonly Dictionary<string, DriveStatusInfo> wrapperLength = new Dictionary<string, DriveStatusInfo>();
        private readonly object uriList = new object();
        
        
        
        
        public DirectoryTableMethodTree()
        {
        }
        
        
        
        
        private const string outputCollection = "SYS";
        private const string childWrapper = "HD";
        private const string previousLine = "DSK";
        private static readonly SeverityTraceSource logCollection = new SeverityTraceSource("CurrentDrives");
        
        
        public string CopyConnection
        {
            get
            {
                return this.cancelDisposed.Name;
            }
        }



        public string JoinView
        {
            get
            {
                return this.queryPosition.Name;
            }
        }



        public void DisableDirectory()
        {
            var drives = DriveInfo.GetDrives();
            // Matches "C:\" exactly, so a lowercase or differently formatted name would not be
            // found.
            var systemDriveIndex = Array.FindIndex(drives, drive => drive.Name == "C:\\");

            if (systemDriveIndex >= 0)
            {
                this.cancelDisposed = drives[systemDriveIndex];
                // On Callisto this takes the drive that follows C: in the array; if C: is last,
                // C: itself is used.
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Callisto && systemDriveIndex + 1 < drives.Length) 
                    this.queryPosition = drives[systemDriveIndex + 1];
                else
                    this.queryPosition = this.cancelDisposed;
            }
            else
            {
                DirectoryTableMethodTree.logCollection.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
                throw new InvalidOperationException("Cannot find C: disk drive!");
            }
        }
        

        /// <summary>
        /// Marks every known drive unavailable without removing it, so labels already given stay
        /// stable across rescans.
        /// </summary>
        public void AllocateStore()
        {
            lock (this.uriList)
            {
                foreach (var item in this.wrapperLength) 
                {
                    item.Value.IsAvailable = false;
                }
            }
        }



        /// <summary>
        /// Clears availability first so drives that have gone away stay unavailable; drives still
        /// present are set again by OrderMenu.
        /// </summary>
        public void CleanClient()
        {
            this.AllocateStore();

            lock (this.uriList)
            {
                foreach (var item in DriveInfo.GetDrives()) 
                {
                    this.OrderMenu(item);
                }
            }
        }


        /// <summary>
        /// Returns the label for a drive name, or "DSK" when the drive is unknown. The name must
        /// have at least two characters.
        /// </summary>
        public string ListStream(string outputCollection)
        {
            lock (this.uriList)
            {
                DriveStatusInfo value;
                if (this.wrapperLength.TryGetValue(this.PrintOutline(outputCollection), out value))
                {
                    return value.UserName;
                }
            }

            return previousLine;
        }



        /// <summary>
        /// Checks every drive's availability again before filtering, so the result reflects the
        /// current state rather than the last scan.
        /// </summary>
        public List<DriveStatusInfo> CloneOutline()
        {
            lock (this.uriList)
            {
                this.wrapperLength.Values.ForEach(this.IncreaseForm);
                return this.wrapperLength.Values.Where(drive => drive.IsAvailable).ToList();
            }
        }


        /// <summary>
        /// Existing entries keep their label and only get a new DriveInfo and availability; new
        /// entries get a label numbered from the current count. Any failure is logged and the drive
        /// is skipped.
        /// </summary>
        private void OrderMenu(DriveInfo outputCollection)
        {
            try
            {
                if (DirectoryTableMethodTree.logCollection.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DirectoryTableMethodTree.logCollection.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", outputCollection.DriveType, outputCollection.Name, outputCollection.IsReady);
                }

                string key = this.PrintOutline(outputCollection.Name);
                if (this.wrapperLength.ContainsKey(key))
                {
                    this.wrapperLength[key].SystemDriveInfo = outputCollection;
                    this.wrapperLength[key].IsAvailable = this.AddEditor(outputCollection);
                    DirectoryTableMethodTree.logCollection.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", this.wrapperLength[key].SystemDriveInfo.Name, this.wrapperLength[key].UserName, this.wrapperLength[key].IsAvailable);
                }
                else
                {
                    // The label is computed before the entry is added, so the new drive is not
                    // counted in its own number.
                    DriveStatusInfo DriveStatusInfo = new DriveStatusInfo(outputCollection);
                    DriveStatusInfo.UserName = this.ReplaceDomain(outputCollection);
                    DriveStatusInfo.IsAvailable = this.AddEditor(outputCollection);
                    this.wrapperLength[key] = DriveStatusInfo;
                    DirectoryTableMethodTree.logCollection.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", DriveStatusInfo.SystemDriveInfo.Name, DriveStatusInfo.UserName);
                }
            }
            catch (Exception ex)
            {
                DirectoryTableMethodTree.logCollection.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
            }
        }


        private string ReduceAddin(DriveType outputCollection)
        {
            switch (outputCollection)
            {
                case DriveType.Fixed:
                    return childWrapper;
                case DriveType.Network:
                    return "NET";
                case DriveType.Removable:
                    return "USB";
                case DriveType.CDRom:
                    return "CD";
                default:
                    return previousLine;
            }
        }



        /// <summary>
        /// The number is one more than the drives of this type already known, e.g. two USB drives
        /// known gives USB3. The main HD drive is plain "HD", and on Callisto the C: drive is
        /// "SYS".
        /// </summary>
        private string ReplaceDomain(DriveInfo outputCollection)
        {
            var number = 1 + this.ReduceForm(outputCollection.DriveType);

            if (outputCollection.DriveType == DriveType.Fixed)
            {
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Callisto && outputCollection.Name == CopyConnection)
                {
                    return DirectoryTableMethodTree.outputCollection;
                }

                if (outputCollection.Name == JoinView) 
                    return childWrapper;
                else 
                    return childWrapper + number;
            }

            return this.ReduceAddin(outputCollection.DriveType) + number;
        }



        private int ReduceForm(DriveType outputCollection)
        {
            return this.wrapperLength.Values.Count(drive => drive.AddedDriveType == outputCollection);
        }


        /// <summary>
        /// Only removable and network drives, plus the qualifying fixed drive, count as usable, and
        /// only when ready. Elsewhere than Callisto, any fixed drive whose root is not read-only
        /// qualifies.
        /// </summary>
        private bool AddEditor(DriveInfo outputCollection)
        {
            try
            {
                var isRemovable = outputCollection.DriveType == DriveType.Removable;

                bool isSystem;
                if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Callisto)
                    isSystem = (outputCollection.DriveType == DriveType.Fixed && outputCollection.Name == this.queryPosition.Name);
                else
                    isSystem = (outputCollection.DriveType == DriveType.Fixed && (outputCollection.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);

                var isNetwork = outputCollection.DriveType == DriveType.Network;

                return (isRemovable || isSystem || isNetwork) && outputCollection.IsReady;
            }
            catch (Exception )
            {
                // Drives that cannot be queried are ignored.
                return false;
            }
        }



        private string PrintOutline(string outputCollection)
        {
            // Two characters such as "C:" form the key; a shorter name throws.
            return outputCollection.Substring(0, 2).ToUpperInvariant();
        }


        private void IncreaseForm(DriveStatusInfo outputCollection)
        {
            outputCollection.IsAvailable = this.AddEditor(outputCollection.SystemDriveInfo);
        }
    }
}
