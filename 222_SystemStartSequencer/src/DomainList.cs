namespace SystemStartSequencer
{
    using PRIRORA.Utils;
    using PRIRORA.Utils.Collections;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Receives a progress value as a percentage, presumably 0 to 100.
    /// </summary>
    public delegate void DatabaseCollection(int percent);

    /// <summary>
    /// State kept per running application instance while the sequencer starts, watches and stops
    /// it.
    /// </summary>
    public interface DomainList
    {
        LineCollection ConnectStub { get; }

        string Id { get; }
        bool Suspended { get; set; }
        bool Faulted { get; set; }

        // Indicates that this application instance has been reported as being disconnected from launcher.
        // This flag should be reset on receiving the first incoming heartbeat.
        void PublishBuilder();
        /// <summary>
        /// Set when the instance is reported disconnected from the launcher; cleared by the first
        /// incoming heartbeat.
        /// </summary>
        bool IncludeInProgress { get; set; }

        // Which bitness (eg 32/64) are we after?
        QueueSite ProcessBitness { get; set; }

        // An indicator that we have been restarted for whatever reason.
        // This flag should be reset after the first ( accurate ) heartbeat has been received
        // and after the parms etc. have been repopulated from recent registry values.
        bool Restarted { get; set; }

        // An indicator that this application should be restarted ASAP.
        bool RestartRequested { get; set; }

        // An indicator that this application should be asked to do garbage collection ASAP.
        bool GarbageCollectionRequested { get; set; }

        // An indicator that this application should be asked to do a GC dump ASAP.
        bool GcDumpRequested { get; set; }

        // Percentage of graceperiod that has been already closed.
        int PercentClosed { get; set; }

        // A place for this instance to store it's API endpoint locally. Mainly used for calling start and close.
        string LocalInformationEndpoint { get; set; }
        /// <summary>
        /// Carries data used to repopulate the instance after a restart, before Restarted is
        /// cleared.
        /// </summary>
        void LoadRegistry(string data);
    }

    /// <summary>
    /// Operations and a flag that this interface exposes under the name HidePath.
    /// </summary>
    public interface ProjectDictionary
    {
        bool HidePath { get; }

        void TestMemory();

        void ConnectDockingPane();
    }
}
