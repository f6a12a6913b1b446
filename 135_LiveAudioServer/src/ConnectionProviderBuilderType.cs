/*
 * Lists the parameter kinds used by the audio server. Each member carries a DisplayAs kind. Many
 * also carry a ParameterMappingKey, which may name a family such as Input or NetIo and sometimes
 * an explicit key string. From LocalOwnershipAction to the end, members carry only a display kind.
 */
using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using DisplayAs = PRIRORA.NetworkTypes.DisplayAs;

namespace LiveAudioServer
{
    /// <summary>
    /// No member is given an explicit value, so each member's numeric value is its position counted
    /// from zero. Inserting or reordering members shifts the value of every later member.
    /// </summary>
    enum ConnectionProviderBuilderType
    {
        /// <summary>
        /// Family has value 0, which is the default of the enum type. It is the only member that
        /// uses the Family display kind.
        /// </summary>
        [DisplayAs(DisplayAs.Family)]
        Family,

        /// <summary>
        /// Set's the Attention LED state for channels.
        /// </summary>
        [ParameterMappingKey]
        [DisplayAs(DisplayAs.Address)]
        Attention,

        /// <summary>
        /// Clears attention LEDs across all IO boxes.
        /// </summary>
        [DisplayAs(DisplayAs.Address)]
        ClearAllAttentionLeds,


		/// <summary>
		/// The key string "Mode" differs from the member name, so this NetIo key does not follow
		/// the member name.
		/// </summary>
		[DisplayAs(DisplayAs.Address)]
		[ParameterMappingKey(Families.NetIo, "Mode")]
        NetIoAnalogueMicInputMode,

        /// <summary>
        /// This is a bare mapping attribute with no family or key string, unlike the Input and
        /// NetIo members that follow.
        /// </summary>
        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey]
        PhantomPower,

        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey]
        Mute,

        /// <summary>
        /// Gain, GainOffset and AchievedGain share the Input family and the Float display kind.
        /// </summary>
        [DisplayAs(DisplayAs.Float)]
        [ParameterMappingKey(Families.Input)]
        Gain,

        [DisplayAs(DisplayAs.Float)]
        [ParameterMappingKey(Families.Input)]
        GainOffset,

        [DisplayAs(DisplayAs.Float)]
        [ParameterMappingKey(Families.Input)]
        AchievedGain,

        [ParameterMappingKey(Families.Input)]
        [DisplayAs(DisplayAs.Address)]
        HighSensitivity,

        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey(Families.Input)]
        Pad,


        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey(Families.Input)]
        HpfIn,


        /// <summary>
        /// Applies mic gain.
        /// </summary>
        [DisplayAs(DisplayAs.Float)]
        [ParameterMappingKey(Families.NetIo, "MicGain")]
        NetIoMicGain,


        /// <summary>
        /// This compensation point has a matching compensating trim, and both are cleared by
        /// ResetNetIoMicGainCompensation below, according to that member's summary.
        /// </summary>
        [DisplayAs(DisplayAs.Float)]
        [ParameterMappingKey(Families.NetIo, "MicGainCompensationPoint")]
        NetIoMicGainCompensationPoint,


        [DisplayAs(DisplayAs.Float)]
        [ParameterMappingKey(Families.NetIo, "MicGainCompensatingTrim")]
        NetIoMicGainCompensatingTrim,

        /// <summary>
        /// Reset the gain compensation parameters: NetIoMicGainCompensationPoint, NetIoMicGainCompensatingTrim.
        /// </summary>
        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey(Families.NetIo, "ResetMicGainCompensation")]
        ResetNetIoMicGainCompensation,

        /// <summary>
        /// Applies line gain.
        /// </summary>
        [DisplayAs(DisplayAs.Float)]
        [ParameterMappingKey(Families.NetIo, "LineGain")]
        NetIoLineGain,

        [ParameterMappingKey(Families.NetIo, "LineGainCompensationPoint")]
        [DisplayAs(DisplayAs.Float)]
        NetIoLineGainCompensationPoint,

        [ParameterMappingKey(Families.NetIo, "LineGainCompensatingTrim")]
        [DisplayAs(DisplayAs.Float)]
        NetIoLineGainCompensatingTrim,


        [ParameterMappingKey(Families.NetIo, "ResetLineGainCompensation")]
        [DisplayAs(DisplayAs.Address)]
        ResetNetIoLineGainCompensation,

        /// <summary>
        /// Signal clips before the compensation block does.
        /// </summary>
        [ParameterMappingKey(Families.NetIo, "UncompensatedSignalClipFlag")]
        [DisplayAs(DisplayAs.Address)]
        UncompensatedSignalClipFlag,

        /// <summary>
        /// Signal clips after the compensation block does.
        /// </summary>
        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey(Families.NetIo, "CompensatedSignalClipFlag")]
        CompensatedSignalClipFlag,

        /// <summary>
        /// NetIoPad maps to key "Pad" under NetIo, while Pad above is mapped under the Input
        /// family. Only the family tells the two apart.
        /// </summary>
        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey(Families.NetIo, "Pad")]
        NetIoPad,

        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey(Families.NetIo)]
        LimiterIn,

        /// <summary>
        /// This maps to the NetIo "Audition" key. MomentaryGainAudition next to it has no mapping
        /// key.
        /// </summary>
        [ParameterMappingKey(Families.NetIo, "Audition")]
        [DisplayAs(DisplayAs.Address)]
        GainAudition,

        [DisplayAs(DisplayAs.Address)]
        MomentaryGainAudition,

        /// <summary>
        /// OwnerName and LocalOwnershipAction both use the RoString display kind. Of the two, only
        /// OwnerName has a NetIo mapping key.
        /// </summary>
        [DisplayAs(DisplayAs.RoString)]
        [ParameterMappingKey(Families.NetIo)]
        OwnerName,

        [DisplayAs(DisplayAs.Address)]
        [ParameterMappingKey(Families.NetIo)]
        LocalOwnership,

        [DisplayAs(DisplayAs.RoString)]
        LocalOwnershipAction,

        /// <summary>
        /// From here to the end, no member has a ParameterMappingKey. Float is used for gain,
        /// compensation point and trim values, and Address for all the others.
        /// </summary>
        [DisplayAs(DisplayAs.Float)]
        ActiveGain,

        [DisplayAs(DisplayAs.Address)]
        ActivePad,

        [DisplayAs(DisplayAs.Float)]
        ActiveNetIoGain,


        [DisplayAs(DisplayAs.Float)]
        ActiveNetIoGainCompensationPoint,

        [DisplayAs(DisplayAs.Float)]
        ActiveNetIoGainCompensatingTrim,

        [DisplayAs(DisplayAs.Address)]
        ActiveResetNetIoGainCompensation,

        [DisplayAs(DisplayAs.Address)]
        ActiveHighGainSensitivity,


        [DisplayAs(DisplayAs.Address)]
        ActiveHpfLimiterFudgeToGetItWorking,

        /// <summary>
        /// Decrement and increment form a pair, and both use the Address display kind.
        /// </summary>
        [DisplayAs(DisplayAs.Address)]
        NudgeDecrementActiveNetIoGainCompensationPoint,

        [DisplayAs(DisplayAs.Address)]
        NudgeIncrementActiveNetIoGainCompensationPoint,

        /// <summary>
        /// This is the last member, so new members appended after it leave every existing numeric
        /// value unchanged.
        /// </summary>
        [DisplayAs(DisplayAs.Address)]
        LedStatusActiveNetIoGainCompensatingTrim
    }
}
