using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function enabling manual setting of the AFV on level.
    /// </summary>
    internal class TemplateLayout : BoolGenericFunction
    {
        /// <summary>
        /// The initial value.
        /// </summary>
        private static readonly BoolValueEventArgs initialValue = BoolValueEventArgs.False;
        /// <summary>
        /// Preset strings.
        /// </summary>
        private static readonly string[] states = { "Set", "Set On dB" };

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly EmulatorResolver owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateLayout"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        public TemplateLayout(string functionId, AssignerRegularity regularity, int group, int userData, EmulatorResolver parent)
            : base(initialValue, false)
        {
            // The owner is needed so that the input validity of the on level can follow the manual
            // mode.
            this.owner = parent;
            // The manual mode is stored in snapshots and is not grouped.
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
            // When the manual mode is off, the on level accepts no input and is taken over from
            // the fader on release instead.
            this.owner.FormatXmlFile();
        }
    }
}
