namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A component whose data is saved with the project and can be cleared.
    /// </summary>
    public interface ISnapshotable : IHasMutableData
    {
        void ClearSnapshotableData();
    }

    /// <summary>
    /// A component whose data is saved with the project as a snapshot of type <typeparamref name="T"/>.
    /// </summary>
    public interface ISnapshotable<T> : ISnapshotable
    {
        T CurrentSnapshot { get; }

        bool LoadSnapshot(T snapshot);
    }
}
