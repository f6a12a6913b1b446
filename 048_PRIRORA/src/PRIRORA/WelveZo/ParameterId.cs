/*
 * Parameter identifiers with fixed numeric values, each member described by attributes.
 * TypeAttribute names the .NET type of its value and Description gives readable text. The other
 * attributes are PerChannel, Resettable, BypassBuffering, Dependency, WorkCost, StatelessStream,
 * DereferencedByOwnershipDomain and the version markers. Values are explicit and not contiguous:
 * 3, 29 to 31, 43, 45 and 46 have no member.
 */
using System.ComponentModel;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo
{
    [OriginalFeature]
    public enum ParameterId
    {
        /// <summary>
        /// BulkStatus alone has no TypeAttribute, and it carries no other flags.
        /// </summary>
        [Description("Bulk status")]
        BulkStatus = 0,

        [TypeAttribute(typeof(bool))]
        [Description("ADC signal clip"), PerChannel(true)]
        AdcClip = 1,

        [TypeAttribute(typeof(Colour))]
        [Description("Channel colour"), PerChannel(true)]
        ChannelColour = 2,

        /// <summary>
        /// Value 3 is skipped, so GpiState follows ChannelColour at 4.
        /// </summary>
        [Description("GPI state")]
        [PerChannel(true)]
        [TypeAttribute(typeof(bool))]
        GpiState = 4,

        /// <summary>
        /// GpoState and SerialData are the only members marked BypassBuffering; of the two, only
        /// GpoState is also Resettable and PerChannel.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("GPO state")]
        [BypassBuffering(true)]
        [Resettable(true)]
        [PerChannel(true)]
        GpoState = 5,

        /// <summary>
        /// It is marked DeprecatedInVersionOne but has no version attribute of its own for its
        /// addition; unlike ChannelLock, it is not PerChannel.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("GPIO lock")]
        [DeprecatedInVersionOne]
        GpioLock = 6,

        /// <summary>
        /// Its value type is the AnalogueInputMode enum, so its values are Mic as 0 and Line as 1.
        /// </summary>
        [TypeAttribute(typeof(AnalogueInputMode))]
        [Description("Analogue input mode"),
         Resettable(true), PerChannel(true)]
        AnalogueInputMode = 7,

        /// <summary>
        /// Its three Dependency attributes, on AutoPadEnable, OperatingLevel and PadState, name
        /// members declared later, which C# allows because enum members are constants.
        /// </summary>
        [TypeAttribute(typeof(float))]
        [Description("Mic gain"),
         Resettable(true), PerChannel(true),
         Dependency(ParameterId.AutoPadEnable),
         Dependency(ParameterId.OperatingLevel),
         Dependency(ParameterId.PadState),
         WorkCost(100U)]
        MicGain = 8,
        /// <summary>
        /// LineGain depends only on OperatingLevel, not on the pad settings that MicGain lists.
        /// </summary>
        [TypeAttribute(typeof(float))]
        [Description("Line gain"),
         Resettable(true), PerChannel(true),
         Dependency(ParameterId.OperatingLevel),
         WorkCost(100U)]
        LineGain = 9,

        [TypeAttribute(typeof(bool))]
        [Description("Phantom power"),
         Resettable(true), PerChannel(true),
         WorkCost(75U)]
        PhantomPowerState = 10,

        /// <summary>
        /// At 110 ms, PadState has the highest WorkCost after Owner's 125.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("Pad"),
         Resettable(true), PerChannel(true),
         WorkCost(110U)]
        PadState = 11,

        [TypeAttribute(typeof(bool))]
        [Description("Limiter enable"),
         Resettable(true), PerChannel(true)]
        LimiterEnable = 12,

        /// <summary>
        /// LimiterActive is PerChannel but, unlike LimiterEnable above, not Resettable.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("Limiter active"),
         PerChannel(true)]
        LimiterActive = 13,

        /// <summary>
        /// OperatingLevel is not PerChannel, yet MicGain, LineGain, MicCompensation and
        /// LineCompensation all list it as a Dependency.
        /// </summary>
        [TypeAttribute(typeof(int))]
        [Description("Operating level"),
         WorkCost(100U)]
        OperatingLevel = 14,

        [TypeAttribute(typeof(bool))]
        [Description("Input attention"),
         Resettable(true), PerChannel(true),
         WorkCost(25U)]
        InputAttention = 15,

        [TypeAttribute(typeof(bool))]
        [Description("Output attention"),
         Resettable(true), PerChannel(true)]
        OutputAttention = 16,

        [TypeAttribute(typeof(bool))]
        [Description("Channel lock"),
         DeprecatedInVersionOne, PerChannel(true)]
        ChannelLock = 17,

        [TypeAttribute(typeof(bool))]
        [Description("Device protected")]
        DeviceProtect = 18,

        /// <summary>
        /// AutoPadEnable is Resettable but not PerChannel; MicGain and MicCompensation depend on
        /// it.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("Automatic pad enable"),
         Resettable(true)]
        AutoPadEnable = 19,

        [TypeAttribute(typeof(bool))]
        [Description("PSU status"),
         PerChannel(true)]
        PsuStatus = 20,

        [TypeAttribute(typeof(int))]
        [Description("Temperature"),
         PerChannel(true)]
        Temperature = 21,

        [TypeAttribute(typeof(uint))]
        [Description("Fan speed"),
         PerChannel(true)]
        FanSpeed = 22,

        [TypeAttribute(typeof(bool))]
        [Description("Fan status"),
         PerChannel(true)]
        FanStatus = 23,

        [TypeAttribute(typeof(bool))]
        [Description("Input mute"),
         Resettable(true), PerChannel(true),
         WorkCost(25U)]
        InputMute = 24,

        [TypeAttribute(typeof(bool))]
        [Description("Output mute"),
         Resettable(true), PerChannel(true),
         WorkCost(25U)]
        OutputMute = 25,

        /// <summary>
        /// AuditionState is the first member with its own VersionOneFeature; before it, only
        /// GpioLock and ChannelLock carry a version marker, and that marker is their deprecation.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("Audition"),
         Resettable(true), PerChannel(true),
         VersionOneFeature]
        AuditionState = 26,

        /// <summary>
        /// Its value type is the Owner class. It alone is marked DereferencedByOwnershipDomain, and
        /// it is Resettable without being PerChannel.
        /// </summary>
        [TypeAttribute(typeof(Owner))]
        [Description("Owner"), DereferencedByOwnershipDomain(true),
         Resettable(true),
         VersionOneFeature,
         WorkCost(125U)
        ]
        Owner = 27,

        [TypeAttribute(typeof(bool))]
        [Description("Compensated input signal clip"),
         PerChannel(true),
         VersionOneFeature]
        CompensatedInputClip = 28,

        /// <summary>
        /// Values 29 to 31 have no member. SerialData is the only byte[] parameter and the only one
        /// marked StatelessStream.
        /// </summary>
        [TypeAttribute(typeof(byte[]))]
        [Description("Serial data"),
         BypassBuffering(true), StatelessStream(true)]
        SerialData = 32,

        /// <summary>
        /// It repeats MicGain's three dependencies and its work cost of 100, with the attributes in
        /// a different order.
        /// </summary>
        [TypeAttribute(typeof(float))]
        [Description("Mic compensation"),
         Dependency(ParameterId.AutoPadEnable),
         Resettable(true),
         PerChannel(true),
         Dependency(ParameterId.OperatingLevel),
         Dependency(ParameterId.PadState),
         WorkCost(100U),
         VersionOneFeature]
        MicCompensation = 33,

        /// <summary>
        /// MicTrim, like LineTrim, is PerChannel but is neither Resettable nor given a WorkCost.
        /// </summary>
        [TypeAttribute(typeof(float))]
        [Description("Mic trim"),
         PerChannel(true),
         VersionOneFeature]
        MicTrim = 34,
        [TypeAttribute(typeof(float))]
        [Description("Line compensation"), WorkCost(100U),
         Resettable(true), PerChannel(true),
         Dependency(ParameterId.OperatingLevel),
         VersionOneFeature]
        LineCompensation = 35,


        [TypeAttribute(typeof(float))]
        [Description("Line trim"),
         PerChannel(true), VersionOneFeature]
        LineTrim = 36,

        /// <summary>
        /// Members 37 to 48 carry VersionOneDotOneFeature; 43, 45 and 46 have no member.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("Digital Input mute"),
         Resettable(true), PerChannel(true),
         WorkCost(25U), VersionOneDotOneFeature]
        DigitalInputMute = 37,

        [TypeAttribute(typeof(bool))]
        [Description("Digital Output mute"),
         Resettable(true), PerChannel(true),
         WorkCost(25U), VersionOneDotOneFeature]
        DigitalOutputMute = 38,

        [TypeAttribute(typeof(bool))]
        [Description("Input SRC"),
         Resettable(true), PerChannel(true),
         VersionOneDotOneFeature]
        InputSrc = 39,

        [TypeAttribute(typeof(bool))]
        [Description("Output SRC"),
         Resettable(true), PerChannel(true),
         VersionOneDotOneFeature]
        OutputSrc = 40,

        [TypeAttribute(typeof(bool))]
        [Description("Device SRC"),
         PerChannel(true),
         VersionOneDotOneFeature]
        DeviceSrc = 41,

        [TypeAttribute(typeof(bool))]
        [Description("Input SRC Clock Source"),
         Resettable(true), PerChannel(true),
         VersionOneDotOneFeature]
        InputSrcClockSource = 42,

        /// <summary>
        /// It costs 100 ms, four times the 25 of the digital mutes.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("Digital Input Enable"),
         Resettable(true), PerChannel(true),
         WorkCost(100U), VersionOneDotOneFeature]
        DigitalInputEnable = 44,

        [TypeAttribute(typeof(bool))]
        [Description("Network Switch Link Enable"), VersionOneDotOneFeature]
        NetworkSwitchLinkEnable = 47,

        [TypeAttribute(typeof(bool))]
        [Description("Brooklyn Fitted"), PerChannel(true),
         VersionOneDotOneFeature]
        BrooklynFitted = 48,

        /// <summary>
        /// GpioFitted is the only member marked VersionOneDotTwoFeature.
        /// </summary>
        [TypeAttribute(typeof(bool))]
        [Description("GPIO Fitted"), VersionOneDotTwoFeature]
        GpioFitted = 49,

        /// <summary>
        /// EventCount and BatteryStatus carry VersionOneDotThreeFeature, the same marker as the
        /// EventId enum.
        /// </summary>
        [TypeAttribute(typeof(uint))]
        [Description("Event Count"), PerChannel(true),
         VersionOneDotThreeFeature]
        EventCount = 50,

        /// <summary>
        /// Per-channel battery level of wireless inputs, which devices report and no one sets.
        /// Named by RenraTroDeviceComponent; no file gives its wire value, so 51 (after the last
        /// known id) is this project's own.
        /// </summary>
        [TypeAttribute(typeof(uint))]
        [Description("Battery status"), PerChannel(true),
         VersionOneDotThreeFeature]
        BatteryStatus = 51
    }
}
