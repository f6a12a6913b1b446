namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Provides an interface for a project item (a component of the project as a whole), including whether it is to be saved as part of save/load functionality etc.
    /// </summary>
    public interface IProjectItem
    {
        string Name();

        string FileName();

        /// <summary>
        /// The major and minor versions identify the data format that CheckValidDataVersion tests
        /// bytes against.
        /// </summary>
        int DataMajorVersion();

        int DataMinorVersion();

        bool UnsavedData();

        void ClearUnsavedDataFlag();

        /// <summary>
        /// The data is returned through an out parameter, not as a return value.
        /// </summary>
        void Save(out byte[] itemDataBytes);

        void Load(byte[] itemDataBytes);

        void WaitForLoadCompletion();

        void Clear();

        byte[] SerializeData(ProjectItemMemento memento);

        ProjectItemMemento DeserializeData(byte[] data);

        bool CheckValidDataVersion(byte[] data);
    }
}
