/*
 * Holds one parameter, SrcInput, which maps to ParameterId.InputSrc and is marked
 * SubjectToOwnership and Snapshotted.
 */
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum ChannelSwitchInputParameterId {
        [ParameterId(ParameterId.InputSrc)]
        [SubjectToOwnership]
        [Snapshotted]
        SrcInput,
    }
}
