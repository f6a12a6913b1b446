using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Generic function for DynamicCut.
    /// </summary>
    /// <seealso cref="ContextSet" />
    internal class ContextSet : BoolGenericFunction
    {
        /// <summary>
        /// The id.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// Labels for this AssignerFunction in priority order
        /// </summary>
        private static readonly string[] Names = { "Cut", "Cut State" };

        /// <summary>
        /// The trim.
        /// </summary>
        private readonly VectorType monitorSection;

        /// <summary>
        /// Initialises a new instance of the <see cref="ContextSet" /> class.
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
        public ContextSet(
            string assignerName,
            AssignerRegularity visibility,
            int socket,
            int chSelect,
            VectorType section)
            : base(DefaultValue, false)
        {
            // Must be set before any hardware update can run, as UpdateHardware dereferences it
            // without a check.
            monitorSection = section;

            SetFunctions(
                new SwitchGenericAssignerFunction(
                    assignerName,
                    visibility,
                    socket,
                    chSelect,
                    Names,
                    this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware given the new value from the general-purpose CPU.
        /// </summary>
        protected override void UpdateHardware()
        {
            // No storage is attached, so cut always starts false after a reload.
            monitorSection.CloseSolution();
        }
    }
}
