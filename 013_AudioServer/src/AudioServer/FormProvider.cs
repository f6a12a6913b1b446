using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function representing the high frequency balance.
    /// </summary>
    internal class FormProvider : RealGenericFunction
    {
        /// <summary>
        /// Initial function value.
        /// </summary>
        private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(0.0);
        /// <summary>
        /// Preset strings.
        /// </summary>
        private static readonly string[] presets = { "HF", "HF Bal", "High Freq Balance" };

        /// <summary>
        /// The owner.
        /// </summary>
        private readonly OptionsService owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormProvider"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="parent">The parent.</param>
        public FormProvider(string functionId, AssignerRegularity regularity, int group, int userData, OptionsService parent)
            : base(initialValue, -3.0, 3.0, double.NaN, double.NaN, false)
        {
            // The balance runs from -3 to +3 and starts at 0. It is shown in tenths of a dB.
            this.owner = parent;
            // It is stored in snapshots as an offset and follows master/slave linking.
            this.SetFunctions(
                new KnobGenericAssignerFunction(functionId, regularity, group, userData, DisplayAs.KnobTenthdB, presets, this),
                new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Every change of the balance is reported to the owner.
            this.owner.FindAddin();
        }
    }
}
