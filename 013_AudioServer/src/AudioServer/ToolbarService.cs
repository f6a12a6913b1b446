using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function representing the crossover frequency.
    /// </summary>
    internal class ToolbarService : RealGenericFunction
    {
        /// <summary>
        /// Initial function value.
        /// </summary>
        private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(400.0);
        /// <summary>
        /// Preset strings.
        /// </summary>
        private static readonly string[] presets = { "Freq", "Crossover Freq" };

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly OptionsService owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarService"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        public ToolbarService(string functionId, AssignerRegularity regularity, int group, int userData, OptionsService parent)
            : base(initialValue, 300.0, 700.0, double.NaN, double.NaN, false)
        {
            // The crossover runs from 300 to 700 Hz and starts at 400. It has no reset value,
            // because NaN is passed.
            this.owner = parent;
            // It is stored in snapshots as a factor rather than an offset, which suits a
            // frequency. It follows master/slave linking.
            this.SetFunctions(
                new KnobGenericAssignerFunction(functionId, regularity, group, userData, DisplayAs.KnobHz, presets, this),
                new FactorRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Every change of the crossover frequency is reported to the owner.
            this.owner.UpdateForm();
        }
    }
}
