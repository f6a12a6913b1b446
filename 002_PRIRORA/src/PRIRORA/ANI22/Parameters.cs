/*
 * Lists parameter identifiers for analogue inputs, analogue outputs and the device. Attributes
 * mark labels read-only and link mic gain and phantom power to serial names, a gain range and
 * on/off states.
 */
using System.ComponentModel;

using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;

using PRIRORA.ANI22.Annotations;

namespace PRIRORA.ANI22 {

    /// <summary>
    /// The members take implicit values counting up from zero, so reordering or inserting members
    /// changes their numeric values.
    /// </summary>
    public enum AnalogueInputParameterId {
        Name,

        [ReadOnly(true)]
        Label,

        [SerialParameterName("AUDIO_GAIN", true), InputGainRange]
        MicGain,

        [SerialParameterName("PHANTOM_PWR_ENABLE", true), StandardBoolStateValues]
        PhantomPower
    }

    public enum AnalogueOutputParameterId {
        Name,

        [ReadOnly(true)]
        Label,
    }

    public enum DeviceParameterId {
        ConnectionAddress,
        ConnectionStatus
    }
}
