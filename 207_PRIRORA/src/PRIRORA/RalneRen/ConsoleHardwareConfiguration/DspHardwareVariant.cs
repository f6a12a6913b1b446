using System.ComponentModel;

namespace PRIRORA.RalneRen.ConsoleHardwareConfiguration
{
    /// <summary>
    /// Defines various DSP hardware variants.
    /// </summary>
    public enum DspHardwareVariant
    {
        /// <summary>
        /// CPU type matched none of known options
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,
        /// <summary>
        /// Single Xeon E5-1650 (6-Core)
        /// </summary>
        [Description("Single Xeon E5-1650 (6-Core)")]
        SingleIntelXeonE51650,
        /// <summary>
        /// Single Xeon E5-2697 v2 (12-Core)
        /// </summary>
        [Description("Single Xeon E5-2697 v2 (12-Core)")]
        SingleIntelXeonE52697V2,
        /// <summary>
        /// Single Xeon E5-1650 v2 (6-Core)
        /// </summary>
        [Description("Single Xeon E5-1650 v2 (6-Core)")]
        SingleIntelXeonE51650V2,
        /// <summary>
        /// Dual Xeon E5-2697 v2 (Dual 12-Core)
        /// </summary>
        [Description("Dual Xeon E5-2697 v2 (Dual 12-Core)")]
        DualIntelXeonE52697V2,
        /// <summary>
        /// Dual Xeon E5-2687W v3 (Dual 10-Core)
        /// </summary>
        [Description("Dual Xeon E5-2687W v3 (Dual 10-Core)")]
        DualIntelXeonE52687WV3,
        /// <summary>
        /// Dual Xeon E5-2680 v2 (Dual 10-Core)
        /// </summary>
        [Description("Dual Xeon E5-2680 v2 (Dual 10-Core)")]
        DualIntelXeonE52680V2,
        /// <summary>
        /// Single Xeon E5-2618L v4 (10-Core)
        /// </summary>
        [Description("Single Xeon E5-2618L v4 (10-Core)")]
        SingleIntelXeonE52618LV4,
        /// <summary>
        /// Single Xeon E5-2680 v4 (14-Core)
        /// </summary>
        [Description("Single Xeon E5-2680 v4 (14-Core)")]
        SingleIntelXeonE52680V4,
        /// <summary>
        /// Single Xeon Silver 4110 (8-Core)
        /// </summary>
        [Description("Single Xeon Silver 4110 (8-Core)")]
        SingleIntelXeonSilver4110,
        /// <summary>
        /// Single Atom E3845 (4-Core)
        /// </summary>
        [Description("Single Atom E3845 (4-Core)")]
        SingleIntelAtomE3845,
        /// <summary>
        /// Single Xeon E5-2695 v4 (18-Core)
        /// </summary>
        [Description("Single Xeon E5-2695 v4 (18-Core)")]
        SingleIntelXeonE52695V4,
    }
}
