/*
 * Declares a setter-only interface for showing a disable message and three enums; FeveCard values
 * are cast to and from int when firmware update requests are read and sent.
 */
namespace AudioEngine
{
    internal interface IDisableMessageTarget
    {
        /// <summary>
        ///     Sets whether the disable message is shown on the fanBox
        /// </summary>
        bool ShowDisableMessage { set; }
    }

    /// <summary>
    /// Numbered from 0 in declaration order: Card041 is 0, Card023A 1, through Card053B 4.
    /// IODoUpdateFunction casts an input int to this type and FeveCardFirmwareUpdater sends it back
    /// as an int, so reordering changes which card a number means.
    /// </summary>
    internal enum FeveCard
    {
        Card041,
        Card023A,
        Card023B,
        Card053A,
        Card053B
    }

    internal enum StatusCode
    {
        Status0,
        Status1,
        Status2,
        Status3,
        Status4,
        Status5,
        Status6,
        Status7,
        Status8,
        Status9,
        /// <summary>
        /// Explicitly 15, so 10 to 14 have no named member.
        /// </summary>
        Status15 = 15
    }

    /// <summary>
    /// Each member's value equals its suffix, 0 to 96, as no member sets a value.
    /// </summary>
    internal enum MessageKind
    {
        Kind0,
        Kind1,
        Kind2,
        Kind3,
        Kind4,
        Kind5,
        Kind6,
        Kind7,
        Kind8,
        Kind9,
        Kind10,
        Kind11,
        Kind12,
        Kind13,
        Kind14,
        Kind15,
        Kind16,
        Kind17,
        Kind18,
        Kind19,
        Kind20,
        Kind21,
        Kind22,
        Kind23,
        Kind24,
        Kind25,
        Kind26,
        Kind27,
        Kind28,
        Kind29,
        Kind30,
        Kind31,
        Kind32,
        Kind33,
        Kind34,
        Kind35,
        Kind36,
        Kind37,
        Kind38,
        Kind39,
        Kind40,
        Kind41,
        Kind42,
        Kind43,
        Kind44,
        Kind45,
        Kind46,
        Kind47,
        Kind48,
        Kind49,
        Kind50,
        Kind51,
        Kind52,
        Kind53,
        Kind54,
        Kind55,
        Kind56,
        Kind57,
        Kind58,
        Kind59,
        Kind60,
        Kind61,
        Kind62,
        Kind63,
        Kind64,
        Kind65,
        Kind66,
        Kind67,
        Kind68,
        Kind69,
        Kind70,
        Kind71,
        Kind72,
        Kind73,
        Kind74,
        Kind75,
        Kind76,
        Kind77,
        Kind78,
        Kind79,
        Kind80,
        Kind81,
        Kind82,
        Kind83,
        Kind84,
        Kind85,
        Kind86,
        Kind87,
        Kind88,
        Kind89,
        Kind90,
        Kind91,
        Kind92,
        Kind93,
        Kind94,
        Kind95,
        Kind96
    }
}
