using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Generic function for WindowStack.
    /// </summary>
    /// <seealso cref="WindowStack" />
    internal class WindowStack : BoolGenericFunction
    {
        /// <summary>
        /// The id.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        /// <summary>
        /// Labels for this AssignerFunction in priority order
        /// </summary>
        private static readonly string[] Names = { "M2", "Main 2", "Main Mon 2" };

        /// <summary>
        /// Labels for the inverted switch in priority order
        /// </summary>
        private static readonly string[] InvertNames = { "M1", "Main 1", "Main Mon 1" };

        /// <summary>
        /// The trim.
        /// </summary>
        private readonly VectorType monitorSection;

        /// <summary>
        /// Initialises a new instance of the <see cref="WindowStack" /> class.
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
        public WindowStack(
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
            // Creates the inverted companion switch with the M1 labels under the ".Invert" name;
            // the instance is not kept here. GenericAssignerFunction is only available after
            // SetFunctions, so this must follow it.
            new InvertSwitch(
                GenericAssignerFunction.Id,
                GenericAssignerFunction.Name + ".Invert",
                InvertNames,
                false);
        }

        /// <summary>
        /// Updates the hardware given the new value from the general-purpose CPU.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The section reads the current switch state itself; no value is passed down.
            monitorSection.DeleteMenu();
        }
    }
}
