using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Generic function for MonitorMode.
    /// </summary>
    /// <seealso cref="AssemblyResolver" />
    internal class AssemblyResolver : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>
    {
        /// <summary>
        /// The id.
        /// </summary>
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode> DefaultValue =
            new EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>(
                AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode.Normal);

        /// <summary>
        /// Labels for this AssignerFunction in priority order
        /// </summary>
        private static readonly string[] Names = { "Mode", "Main Mode" };

        /// <summary>
        /// The trim.
        /// </summary>
        private readonly VectorType monitorSection;

        /// <summary>
        /// Initialises a new instance of the <see cref="AssemblyResolver" /> class.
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
        public AssemblyResolver(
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

            // Mode defaults to Normal and is not stored, so it resets to Normal on reload.
            SetFunctions(
                new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>(
                    assignerName,
                    visibility,
                    socket,
                    chSelect,
                    Names,
                    this,
                    DisplayAs.BlindsMode),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware given the new value from the general-purpose CPU.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The section reads the selected mode itself; no value is passed.
            monitorSection.SelectStream();
        }
    }
}
