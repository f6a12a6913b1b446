using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib.Interfaces
{
    /// <summary>
    /// Contract for a savable unit; the server usually drives its calls.
    /// </summary>
    public interface IProjectItem
    {
        // These can be called by anybody, but typically these are invoked by the 
        //  project server only.
        void Save(out ProjectItemMemento itemMemento);
        /// <summary>
        /// Loading may finish asynchronously; call WaitForLoadCompletion before using the item's
        /// data.
        /// </summary>
        void Load(ProjectItemMemento itemMemento);

        void WaitForLoadCompletion();
        void Clear();
        void SafeShutdown();
        void WaitForSafeShutdownCompletion();

        /// <summary>
        /// Only the major version is checked, so a minor version change must not break loading.
        /// </summary>
        bool CheckValidDataVersion(int dataMajorVer);
        
        string Name();
        string FileName();

        int DataMajorVersion();
        int DataMinorVersion();

        /// <summary>
        /// Set when the data changes since the last save; the client clears it through
        /// ClearUnsavedStatusFlag.
        /// </summary>
        bool UnsavedData();
        void ClearUnsavedDataFlag();

    }  // end interface IProjectItem
}
