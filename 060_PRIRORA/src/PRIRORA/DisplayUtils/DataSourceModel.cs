/*
 * Declares three enums: channel layouts whose Description attributes supply display labels and
 * whose HasSideSpeakers and HasTopSpeakers attributes mark speaker features, a character-set
 * choice, and a bit-flag set describing routing query results.
 */
using System;
using System.ComponentModel;

namespace PRIRORA.DisplayUtils
{
    // Used to build UI from ChannelMode enums

    public enum ChannelModes
    {
        /// <summary>
        /// None is 0 with an empty Description; each later member takes the next integer in
        /// declaration order, so inserting or reordering members shifts their numeric values.
        /// </summary>
        [Description("")] None = 0,
        [Description("Mono")] Mono,
        [Description("Stereo")] Stereo,
        [Description("LCR")] LCR,
        [Description("4.0")] FourNought,
        [Description("5.1")] FiveOne,
        /// <summary>
        /// The speaker markers sit only on layouts that have them; a layout with no marker
        /// attribute, such as 5.1, carries neither.
        /// </summary>
        [Description("7.1"), HasSideSpeakers(true)] SevenOne,
        [Description("5.1.2"), HasTopSpeakers(true)] FiveOneTwo,
        [Description("5.1.4"), HasTopSpeakers(true)] FiveOneFour,
        [Description("7.1.2"), HasSideSpeakers(true), HasTopSpeakers(true)] SevenOneTwo,
        [Description("7.1.4"), HasSideSpeakers(true), HasTopSpeakers(true)] SevenOneFour,
        [Description("4.0.4"), HasTopSpeakers(true)] FourZeroFour,
        [Description("4-Wide")] FourWide,
        [Description("8-Wide")] EightWide,
        [Description("12-Wide")] TwelveWide,
        [Description("16-Wide")] SixteenWide,
        [Description("24-Wide")] TwentyfourWide,
        [Description("32-Wide")] ThirtyTwoWide
    }

    public enum CharacterSet
    {
        /// <summary>
        /// Values are explicit, so they stay fixed even if members are reordered.
        /// </summary>
        Numeric = 0,
        Alphanumeric = 1,
        Common = 2,
        NumericOnly = 3
    }
}

namespace PRIRORA.DisplayUtils.Routing
{
    /// <summary>
    /// Each value is a distinct power of two, so results combine with bitwise OR and are tested
    /// with AND or HasFlag; None (0) means no flag is set.
    /// </summary>
    [Flags]
    public enum QueryResultFlags
    {
        None = 0,
        IsOnline = 1,
        IsSource = 2,
        IsDestination = 4,
        SubjectIsRoutable = 8,
        SubjectIsRouted = 16,
        AnyIsRouted = 32,
        SubjectIsRoutedToAnyChildren = 64,
        AllChildrenRouted = 128,
        IsSelected = 256,
        IsHidden = 512,
        AllChildrenAreOnline = 1024,
        AllInRouteClientsAreLocal = 2048,
        IsComplete = 4096,
        IsRestricted = 8192,
    }
}
