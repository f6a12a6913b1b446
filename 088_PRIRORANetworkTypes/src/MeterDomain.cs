/*
 * Defines meter domains with explicit values 0 to 7, each labelled by a Description.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The short underlying type makes each value two bytes wide; as with any enum, values outside
    /// 0 to 7 can still be cast in.
    /// </summary>
    public enum MeterDomain : short
    {
        [Description("Dsp Meters")]
        Dsp = 0,
        [Description("Dante Meters")]
        Dante = 1,
        [Description("Daw Control Meters")]
        Daw = 2,
        [Description("Plugin Meters")]
        Plugin = 3,
        [Description("USB Audio Device Meters")]
        UsbAudioDevice = 4,
        [Description("Analogue Rack")]
        AnalogueRack = 5,
        [Description("Remote Daw 1 Meters")]
        RemoteDaw1 = 6,
        [Description("Remote Daw 2 Meters")]
        RemoteDaw2 = 7,
    }
}
