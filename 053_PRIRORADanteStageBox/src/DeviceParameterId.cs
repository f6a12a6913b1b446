/*
 * Lists device-wide parameters: settings mapped to shared ParameterIds, read-only summary flags,
 * and members tagged as switch, channel-ownership or GPO-ownership macros. Implicit values run
 * from OperatingLevel at 0 to DeviceReset at 16, so inserting a member shifts every later value.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.DanteStageBox
{
    [OriginalStageBoxFeature]
    public enum DeviceParameterId
    {
        [ParameterId(ParameterId.OperatingLevel)]
        [OperatingLevels]
        [Snapshotted]
        [SubjectToOwnership]
        OperatingLevel,

        [ParameterId(ParameterId.AutoPadEnable)]
        [SubjectToOwnership]
        [Snapshotted]
        AutoPadEnable,

        [ReadOnly(true)]
        AnySignalClipped,

        /// <summary>
        /// AttentionClearAll passes false to SwitchMacro, while ResetAllGainCompensation and
        /// RecalibrateAll pass true.
        /// </summary>
        [SwitchMacro(false)]
        AttentionClearAll,

        [ReadOnly(true)]
        AnyAttentionEngaged,

        [ParameterId(ParameterId.Owner)]
        [VersionOneStageBoxFeature]
        OwnerName,
        [ParameterId(ParameterId.Owner)]
        [ProvidesLocalOwnershipState]
        [VersionOneStageBoxFeature]
        [Snapshotted]
        LocalOwnership,

        [VersionOneStageBoxFeature]
        [ChannelOwnershipMacroAttribute]
        OwnAllUnownedChannels,

        [ChannelOwnershipMacroAttribute]
        [VersionOneStageBoxFeature]
        OwnOrTakeAllChannels,

        [ChannelOwnershipMacroAttribute]
        [VersionOneStageBoxFeature]
        ReleaseAllOwnedChannels,

        [VersionOneStageBoxFeature]
        [SwitchMacroAttribute(true)]
        ResetAllGainCompensation,

        [VersionOneStageBoxFeature]
        [SwitchMacroAttribute(true)]
        RecalibrateAll,

        [VersionOnePointOneStageBoxFeature]
        [GpoOwnershipMacro]
        OwnAllUnownedGpos,

        [VersionOnePointOneStageBoxFeature]
        [GpoOwnershipMacro]
        OwnOrTakeAllGpos,

        [VersionOnePointOneStageBoxFeature]
        [GpoOwnershipMacro]
        ReleaseAllOwnedGpos,

        [ParameterId(ParameterId.DeviceProtect)]
        [ReadOnly(true)]
        DeviceProtect,

        /// <summary>
        /// DeviceReset is ownership-bound but, unlike OperatingLevel and AutoPadEnable, has no
        /// ParameterId or Snapshotted tag.
        /// </summary>
        [SubjectToOwnership]
        DeviceReset
    }
}
