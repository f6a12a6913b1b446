/*
 * Lists the parameters of an analogue input channel; its attributes mark Label read-only and give
 * the serial names, gain range and on/off values.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.VelneVio.Annotations;
using System.ComponentModel;

namespace PRIRORA.VelneVio
{
    public enum AnalogueInputParameterId
    {
        Name,
        [ReadOnly(true)]
        Label,
        /// <summary>
        /// The true flag passed with the serial name is given meaning only by code outside this
        /// file.
        /// </summary>
        [InputGainRange]
        [SerialParameterName("AUDIO_GAIN", true)]
        MicGain,
        [StandardBoolStateValues]
        [SerialParameterName("PHANTOM_PWR_ENABLE", true)]
        PhantomPower,
    }
}
