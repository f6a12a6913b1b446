using System.ComponentModel;

namespace PRIRORA.TempestDante.IODevice {
    /// <summary>
    /// The numeric values are explicit and do not follow declaration order; they must not be
    /// renumbered.
    /// </summary>
    public enum SubHostId: int {
        [Description("DanteModule")]
        DanteModule = 8,
        
        [Description("DiagnosticEvents")]
        DiagnosticEvents = 9,
        /// <summary> GPIO related types </summary>
        [Description("GPIO")]
        Gpi = 2,
        [Description("Audio")]
        Audio = 1,
        [Description("Temperature")]
        Temperature = 3,
        [Description("Fan")]
        Fan = 4,
        [Description("Psu")]
        Psu = 5,
        [Description("RENSAVIA")]
        Rensavia = 6,
        /// <summary>
        /// The description reads "RENSAVIA Pair" although the member is named ChannelSwitch, so code
        /// that reads descriptions gets that text.
        /// </summary>
        [Description("RENSAVIA Pair")]
        ChannelSwitch = 7
    }
}
