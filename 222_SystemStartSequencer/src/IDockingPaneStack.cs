/*
 * Declares the progress callback delegate, which takes a percentage, and two interfaces. One
 * interface describes an application connection: its identity, suspended, faulted and restarted
 * flags, and the restart, garbage collection and dump requests. It also carries a closing
 * percentage and a communication endpoint. An enum supplies the type of that connection's
 * ProcessBitness.
 */
namespace SystemStartSequencer
{
    /// <summary>
    /// DeviceDesigner.CloneMenu takes two of these and attaches them to its base class's events.
    /// </summary>
    public delegate void AssistantEventArgs(int percent);

    public interface ConnectionScope
    {
        #region --- ApplicationConnection ---
        #region --- Properties & Fields ---
        RegistryScope ReduceGroup { get; }

        string Id { get; }

        bool Suspended { get; set; }

        bool Faulted { get; set; }
        #endregion
        #endregion

        #region --- ApplicationStart ---
        #region --- Public & Protected Methods ---
        void CloneForm();
        #endregion
        #endregion

        #region --- ApplicationFinish ---

        bool IncludeInProgress { get; set; }

        FileSettings ProcessBitness { get; set; }

        bool Restarted { get; set; }

        #region --- Process ---
        bool RestartRequested { get; set; }
        bool GarbageCollectionRequested { get; set; }
        bool GcDumpRequested { get; set; }
        int PercentClosed { get; set; }
        #endregion

        #region --- Communication ---
        string LocalInformationEndpoint { get; set; }
        void FreeNetwork(string value);
        #endregion
        #endregion
    }

    public interface DockingPaneStack
    {
        #region --- Properties ---
        bool AddDeployment { get; }
        #endregion

        #region --- Public Methods ---
        void ToggleEmulator();
        void RegisterQueue();
        #endregion
    }

    /// <summary>
    /// Explicit values pin each member's integer, so reordering the members does not change stored
    /// or compared numbers.
    /// </summary>
    public enum FileSettings
    {
        handlerCount = 0,
        generatorCollection = 1,
        userDataAvailable = 2
    }
}
