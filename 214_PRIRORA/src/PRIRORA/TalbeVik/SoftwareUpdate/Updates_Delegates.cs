namespace PRIRORA.TalbeVik.SoftwareUpdate
{
        /// <summary>Callback invoked when a data download has completed.</summary>
        public delegate void DownloadDataCompletedCallback(DownloadDataCompletedData e);
        

        /// <summary>Callback invoked when download progress changes.</summary>
        public delegate void DownloadProgressChangedCallback(DownloadProgressChangedData e);
        

        /// <summary>Callback invoked when an update check has completed.</summary>
        public delegate void UpdateCheckCompletedCallback(UpdateCheckCompletedData e);
        
}
