/*
 * Lists the two parameters of a channel switch input, an enable and an input sample-rate-converter
 * setting, both snapshotted and subject to ownership.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    [InitialVersionFeature]
    public enum ChannelSwitchInputParameterId
    {
        [Snapshotted]
        [ParameterId(ParameterId.DigitalInputEnable)]
        [SubjectToOwnership]
        Enable,

        [Snapshotted]
        [ParameterId(ParameterId.InputSrc)]
        [SubjectToOwnership]
        SrcInput
    }
}
