namespace SystemStartSequencer
{
    /// <summary>
    /// Describes a service for bringing a group of related system elements on to line,
    /// and taking a group of related system elements off line.
    /// </summary>
    public interface ControlService
    {
        /// <summary>
        /// Every service exposes a ConnectionQueue through this member.
        /// </summary>
        ConnectionQueue EditAssistant { get; }

        /// <summary>
        /// Load resources that this service requires.
        /// </summary>
        void LoadResource();

        /// <summary>
        /// Gets the identifier of the service
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets and sets a value indicating whether the service is suspended
        /// </summary>
        bool Suspended { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether the service is faulted
        /// </summary>
        bool Faulted { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether the service is included in progress
        /// </summary>
        bool IncludeInProgress { get; set; }

        /// <summary>
        /// Holds one of the GroupFactory values for this service.
        /// </summary>
        GroupFactory ProcessBitness { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether restart processes were already triggered this session.
        /// </summary>
        bool Restarted { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether restart was requested.
        /// </summary>
        bool RestartRequested { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether garbage collection be ran.
        /// </summary>
        bool GarbageCollectionRequested { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether a gc.dmp was requested.
        /// </summary>
        bool GcDumpRequested { get; set; }

        /// <summary>
        /// Gets and sets the percent complete for closing application during restart
        /// </summary>
        int PercentClosed { get; set; }

        /// <summary>
        /// Gets and sets the string representing the local information endpoint
        /// </summary>
        string LocalInformationEndpoint { get; set; }

        /// <summary>
        /// Takes a string identifying which entry to remove.
        /// </summary>
        void RemoveBuilder(string currentSession);
    }

    /// <summary>
    /// The member names are used as they stand. Their numeric values follow declaration order, from
    /// 0 to 2.
    /// </summary>
    public enum GroupFactory
    {
        currentSession,

        rootOptions,

        userDataHeader
    }

    /// <summary>
    /// A contract with one action that resolves and one that clears, plus a read-only flag.
    /// </summary>
    public interface GroupLayout
    {
        void ResolveVector();

        void ClearResource();

        bool ExitActivity { get; }
    }

    /// <summary>
    /// Callback that receives a progress value as an integer percentage.
    /// </summary>
    public delegate void XmlFileConverter(int percent);
}
