using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Assigner function reporting the DSP hardware variant.
    /// </summary>
    /// <remarks>
    /// This assigner is used to specify the variant of the DSP hardware.
    /// </remarks>
    internal class DeploymentLayout : AssignerFunction
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance with the specified name prefix.
        /// </summary>
        /// <param name="prefix"> The function name prefix. </param>
        public DeploymentLayout(string prefix)
            : base(prefix + @"DspHwVariant", AssignerRegularity.DspProcessCount, 0, 0,
                DisplayAs.HARDWARE_VARIANT,
                defaultValue)
        {
        }

        /// <summary>
        /// Static so every instance uses the same default value, which reports the Normal variant.
        /// </summary>
        private static readonly EnumValueEventArgs<DspHardwareVariant> defaultValue =
            new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.Normal);

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The setter is not currently implemented.
        /// </summary>
        /// <param name="e"> The event argument. </param>
        protected override void Input(ValueEventArgs e)
        {
            // No-op
        }

        #endregion Methods
    }
}
