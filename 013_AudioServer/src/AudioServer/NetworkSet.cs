using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function representing a level of the AFV processing block.
    /// </summary>
    internal class NetworkSet : RealGenericFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSet"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="initial">The initial value.</param>
        /// <param name="states">Preset strings.</param>
        /// <param name="parent">The parent.</param>
        public NetworkSet(string functionId, AssignerRegularity regularity, int group, int userData, RealValueEventArgs initial, string[] states, EmulatorResolver parent)
            : base(initial, -10000.0, 10.0, -85.0, double.NaN, false)
        {
            // The range is -10000 to +10 dB with a reset value of -85. The initial value of -10000
            // sits at the bottom of the range. The level is stored in snapshots as an offset and
            // is never grouped.
            this.SetFunctions(
                new KnobGenericAssignerFunction(functionId, regularity, group, userData, DisplayAs.KnobTenthdB, states, this),
                new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection, default(bool?)),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware() { }
    }
}
