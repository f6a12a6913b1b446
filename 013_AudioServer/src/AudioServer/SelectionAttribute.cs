using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Generic function for MonitorSource.
    /// </summary>
    /// <seealso cref="SelectionAttribute" />
    internal class SelectionAttribute : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>
    {
        /// <summary>
        /// The id.
        /// </summary>
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource> DefaultValue =
            new EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>(
                AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource.Source);

        /// <summary>
        /// Labels for this AssignerFunction in priority order
        /// </summary>
        private static readonly string[] Names = { "MSrc", "Mon Source" };

        /// <summary>
        /// The trim.
        /// </summary>
        private readonly VectorType monitorSection;

        /// <summary>
        /// Initialises a new instance of the <see cref="SelectionAttribute" /> class.
        /// </summary>
        /// <param name="assignerName">
        /// The assigner name.
        /// </param>
        /// <param name="visibility">
        /// The assigner visibility.
        /// </param>
        /// <param name="socket">
        /// The socket.
        /// </param>
        /// <param name="chSelect">
        /// Value for parameter "ChSelect".
        /// </param>
        /// <param name="section">
        /// The trim.
        /// </param>
        public SelectionAttribute(
            string assignerName,
            AssignerRegularity visibility,
            int socket,
            int chSelect,
            VectorType section)
            : base(DefaultValue, null, false)
        {
            // Must be set before any hardware update can run, as UpdateHardware dereferences it
            // without a check.
            monitorSection = section;

            // The main monitor source defaults to Source and is stored in the showfile.
            SetFunctions(
                new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>(
                    assignerName,
                    visibility,
                    socket,
                    chSelect,
                    Names,
                    this,
                    DisplayAs.BlindsMode),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.LocalNameStorage),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware given the new value from the general-purpose CPU.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The section reads the selected source itself; no value is passed.
            monitorSection.ShowDatabase();
        }
    }
}
