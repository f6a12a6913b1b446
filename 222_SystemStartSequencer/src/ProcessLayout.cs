using System.Windows;

namespace SystemStartSequencer
{
    /// <summary>
    ///   Interface representing a process in the start sequence.
    /// </summary>
    public interface ProcessLayout
    {
        /// <summary>
        /// Method for launching the process
        /// </summary>
        void BuildAspect();

        /// <summary>
        /// Indicates whether the process is included in the progress
        /// </summary>
        bool IncludeInProgress { get; set; }

        /// <summary>
        /// Window resolves to the enum below, not System.Windows.Window, because types in the
        /// enclosing namespace are found before using directives.
        /// </summary>
        Window ProcessBitness { get; set; }

        /// <summary>
        /// Returns the identifier of the process
        /// </summary>
        string Id { get; }

        /// <summary>
        ///   Status indicating if the process has been restarted or not.
        /// </summary>
        bool Restarted { get; set; }

        /// <summary>
        ///   Status indicating if the process has been started - but restart is required.
        /// </summary>
        bool RestartRequested { get; set; }

        bool Suspended { get; set; }

        /// <summary>
        ///   Set to true if process has faulted when restart was requested. These cannot be restarted again, must be started manually.
        /// </summary>
        bool Faulted { get; set; }

        bool GarbageCollectionRequested { get; set; }

        bool GcDumpRequested { get; set; }

        int PercentClosed { get; set; }

        /// <summary>
        /// EndpointAddress that can be used to send local information commands to service. Set if service is localy installed.
        /// </summary>
        string LocalInformationEndpoint { get; set; }

        void CleanCommand(string nameInstance);

        BitmapConverter PublishActivator { get; }
    }

    public enum Window
    {
        /// <summary>
        /// nameInstance is 0, so it is the value an unset Window field or property holds.
        /// </summary>
        nameInstance = 0, handlerHandle, childOutput
    }
}
