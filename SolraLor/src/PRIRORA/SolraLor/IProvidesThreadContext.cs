namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells whether the calling thread is one of the program's threads whose work the network
    /// model watches: snapshot recall, project loading or route making.
    /// </summary>
    public interface IProvidesThreadContext
    {
        bool IsOnSnapshotRecallThread { get; }

        bool IsOnProjectLoadingThread { get; }

        bool IsOnRouteMakingThread { get; }
    }
}
