using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib.Interfaces
{
    /// <summary>
    /// Server side; it runs background saves and notifies the handlers registered here.
    /// </summary>
    public interface IProjectServer
    {
        /// <summary>
        /// If this is true, it means that project items are currently being saved.
        /// </summary>
        bool BackgroundSaveInProgress { get; }
        void StartBackgroundChecker();

        void RegisterCommandStartedHandler(IHandlesCommandStartExecuting handler, CommandType[] cmds);
        void DeregisterCommandStartedHandler(IHandlesCommandStartExecuting handler);

        /// <summary>
        /// A handler is called only for the listed phases and command types.
        /// </summary>
        void RegisterCommandFinishedHandler(IHandlesCommandFinishStatus handler, WorkPhase[] phases, CommandType[] cmds);
        void DeregisterCommandFinishedHandler(IHandlesCommandFinishStatus handler);

    }  // end interface IProjectServer
}
