/*
 * The values 0 to 2 are ordinals, not decibels; the Description texts give 0dB, -3dB and -6dB.
 */
namespace PRIRORA.NetworkTypes {
    using ProtoBuf;
    using System.ComponentModel;

    public enum DownMixerAttenuation {
        [Description("0dB")]
        ZerodB = 0,
        [Description("-3dB")]
        Minus3dB = 1,
        [Description("-6dB")]
        Minus6dB = 2,
    }
}
