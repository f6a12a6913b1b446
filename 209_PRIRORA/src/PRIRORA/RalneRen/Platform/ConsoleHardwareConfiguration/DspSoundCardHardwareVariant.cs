/*
 * Four variants numbered 0 to 3, each with Description attribute text; only Mezz020's text differs
 * from its name.
 */
using System.ComponentModel;

namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
    public enum DspSoundCardHardwareVariant
    {
        [Description("020")]
        Mezz020 = 0,

        [Description("D020X1")]
        D020X1 = 1,

        [Description("D120")]
        D120 = 2,

        [Description("D020X3")]
        D020X3 = 3,
    }
}
