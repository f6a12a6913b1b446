/*
 * Declares enums for event sources, destinations, triggers and actions, most with Description
 * labels, all with implicit positional values. Names are mirrored across enums but numbers are not
 * always: Function is 4 in both the destination and source enums, yet Fader is 7 in destinations
 * and 9 in sources. Casting a value from one enum to the other therefore does not keep its
 * meaning.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.Events
{
    public enum EventDestinationType
    {
        [Description("None")]
        None,

        [Description("Automation Input")]
        AutomationInput,

        [Description("GP Output")]
        GpiOutput,

        [Description("MIDI Output")]
        MidiOutput,

        [Description("Console Function")]
        Function,

        [Description("User Key Tally")]
        UserKeyTally,

        [Description("AFV")]
        AudioFollowVideo,

        [Description("Fader Function")]
        Fader
    }

    public enum EventSourceType
    {
        [Description("None")]
        None,

        [Description("Automation Output")]
        AutomationOutput,

        [Description("GP Input")]
        GpiInput,

        [Description("MIDI Input")]
        MidiInput,

        [Description("Console Function")]
        Function,

        [Description("User Key")]
        UserKey,

        [Description("Fader Open")]
        FaderStartOpen,

        [Description("Fader Close")]
        FaderStartClose,

        [Description("Path Control")]
        PathControl,

        [Description("Fader Function")]
        Fader
    }

    /// <summary>
    /// This enum has no labels and no unset member; Active (0) is the default.
    /// </summary>
    public enum EventTriggerType
    {
        Active,
        Any,
        All
    }

    public enum EventType
    {
        [Description("Generic")]
        Generic,

        [Description("Automation Input")]
        AutomationInput,

        [Description("Automation Output")]
        AutomationOutput,

        [Description("User Key")]
        UserKey,

        [Description("Console Function")]
        ConsoleFunction
    }

    /// <summary>
    /// Unknown (0) is the default, and the five actions follow as 1 to 5.
    /// </summary>
    public enum FaderDestinationOption
    {
        Unknown,
        FollowOn,
        FollowOff,
        Toggle,
        TurnOn,
        TurnOff
    }

    public enum FaderStartAction
    {
        Open,
        Close
    }

    /// <summary>
    /// This enum has the same members in the same order as FaderDestinationOption, so equal names
    /// share equal values.
    /// </summary>
    public enum FunctionDestinationOption
    {
        Unknown,
        FollowOn,
        FollowOff,
        Toggle,
        TurnOn,
        TurnOff
    }

    /// <summary>
    /// These names also appear in UserKeyAction, but with different values: Unknown comes first
    /// here, so Latching is 1 in this enum and 0 in UserKeyAction.
    /// </summary>
    public enum GpiInputAction
    {
        [Description("Unknown")]
        Unknown,

        [Description("Latching")]
        Latching,

        [Description("Momentary")]
        Momentary,

        [Description("Latch-On-Hold")]
        LatchOnHold,

        [Description("Momentary-On-Hold")]
        MomentaryOnHold
    }

    /// <summary>
    /// Latching and Momentary sit at 1 and 2 as they do in GpiInputAction, but Pulse, TurnOn and
    /// TurnOff take the place of the hold variants.
    /// </summary>
    public enum GpiOutputAction
    {
        [Description("Unknown")]
        Unknown,

        [Description("Latching")]
        Latching,

        [Description("Momentary")]
        Momentary,

        [Description("Pulse")]
        Pulse,

        [Description("Turn On")]
        TurnOn,

        [Description("Turn Off")]
        TurnOff
    }

    /// <summary>
    /// There is no unknown member, so the default value 0 is Latching.
    /// </summary>
    public enum UserKeyAction
    {
        [Description("Latching")]
        Latching,

        [Description("Momentary")]
        Momentary,

        [Description("Latch-On-Hold")]
        LatchOnHold,

        [Description("Momentary-On-Hold")]
        MomentaryOnHold
    }
}
