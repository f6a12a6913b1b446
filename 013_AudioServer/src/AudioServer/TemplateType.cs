using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function representing a time parameter of the AFV processing block.
    /// </summary>
    internal class TemplateType : RealGenericFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateType"/> class.
        /// </summary>
        /// <param name="functionId">The function ID.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The initial group number.</param>
        /// <param name="userData">The initial user data.</param>
        /// <param name="states">Preset strings.</param>
        /// <param name="initial">The initial value.</param>
        /// <param name="minimum">The minimum value.</param>
        /// <param name="maximum">The maximum value.</param>
        /// <param name="parent">The parent.</param>
        public TemplateType(string functionId, AssignerRegularity regularity, int group, int userData, string[] states, RealValueEventArgs initial, double minimum, double maximum, EmulatorResolver parent)
            : base(initial, minimum, maximum, Math.Max(1.0, minimum), double.NaN, false)
        {
            // Time values use a logarithmic knob. The reset value is at least 1, which keeps it
            // above zero on that scale, and for a minimum of 0 the reset value is 1.
            this.SetFunctions(
                new KnobGenericAssignerFunction(functionId, regularity, group, userData, DisplayAs.LogKnobFiveMSec, states, this, false, ScaleType.Logarithmic),
                new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware() { }
    }
}
