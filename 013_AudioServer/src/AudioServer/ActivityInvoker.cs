using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function enabling the AFV processing block.
    /// </summary>
    internal class ActivityInvoker : BoolGenericFunction
    {
        /// <summary>
        /// The initial value.
        /// </summary>
        private static readonly BoolValueEventArgs initialValue = BoolValueEventArgs.False;
        /// <summary>
        /// Preset strings.
        /// </summary>
        private static readonly string[] states = { "ON", "AFV ON" };

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly EmulatorResolver owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityInvoker"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        public ActivityInvoker(string functionId, AssignerRegularity regularity, int group, int userData, EmulatorResolver parent)
            : base(initialValue, false)
        {
            // The owner is needed so that a change of the enable state can reassign the fader
            // control.
            this.owner = parent;
            // The enable state is stored in snapshots but is never grouped, so each block is
            // switched on and off on its own.
            this.SetFunctions(
                new SwitchGenericAssignerFunction(functionId, regularity, group, userData, states, this),
                new SnapshotStorageGenericStorage(this, parent.AutoSection),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // When the block is disabled, the fader control is assigned to no function, whatever
            // automatic level type is selected.
            this.owner.CleanFunction();
        }
    }
}
