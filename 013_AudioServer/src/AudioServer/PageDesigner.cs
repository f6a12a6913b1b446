using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function representing the fire state of the AFV processing block.
    /// </summary>
    internal class PageDesigner : BoolGenericFunction
    {
        /// <summary>
        /// The initial value.
        /// </summary>
        private static readonly BoolValueEventArgs initialValue = BoolValueEventArgs.False;
        /// <summary>
        /// Preset strings.
        /// </summary>
        private static readonly string[] states = { "Fire" };

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly EmulatorResolver owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageDesigner"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        public PageDesigner(string functionId, AssignerRegularity regularity, int group, int userData, EmulatorResolver parent)
            : base(initialValue, false)
        {
            // The owner is needed so that every change of the fire state is handled by the
            // processing block.
            this.owner = parent;
            // The fire state uses no storage, so it is not restored from snapshots. It always
            // starts unfired.
            this.SetFunctions(
                new SwitchGenericAssignerFunction(functionId, regularity, group, userData, states, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The owner compares the new state with the last one it handled, so repeated values
            // and values set while the auto-off timer runs have no effect.
            this.owner.ExtractMemory();
        }
    }
}
