namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// A disk shown in a browser pane's disk list: its system path (the drive root the file
    /// commands name) and its space, as the disk manager last reported it.
    /// </summary>
    public class DiskInfoViewModel : ViewModel
    {
        private long capacity;
        private long availableSpace;

        public DiskInfoViewModel(string diskPath)
        {
            SystemPath = diskPath;
        }

        public string SystemPath { get; }

        public long Capacity
        {
            get { return capacity; }
            private set
            {
                if (capacity != value)
                {
                    capacity = value;
                    OnPropertyChanged("Capacity");
                }
            }
        }

        public long AvailableSpace
        {
            get { return availableSpace; }
            private set
            {
                if (availableSpace != value)
                {
                    availableSpace = value;
                    OnPropertyChanged("AvailableSpace");
                }
            }
        }

        /// <summary>
        /// Takes the disk's size and free space from the disk manager's report.
        /// </summary>
        public void UpdateSpace(long driveCapacity, long driveAvailableSpace)
        {
            Capacity = driveCapacity;
            AvailableSpace = driveAvailableSpace;
        }
    }
}
