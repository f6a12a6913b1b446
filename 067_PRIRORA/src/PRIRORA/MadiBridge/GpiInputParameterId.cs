using ParameterId = PRIRORA.WelveZo.ParameterIdAttribute;
using PRIRORA.MadiBridge.Annotations;
using System.ComponentModel;

namespace PRIRORA.MadiBridge {
    /// <summary>
    /// GPI input parameter IDs.
    /// </summary>
    [OriginalMadiBridgeFeature]
    public enum GpiInputParameterId {
        /// <summary>
        /// The GPI state.
        /// </summary>
        [ReadOnly(true)]
        [ParameterId(WelveZo.ParameterId.GpiState)]
        State,
    }
}
