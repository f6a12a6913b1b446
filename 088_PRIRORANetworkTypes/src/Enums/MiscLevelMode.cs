/*
 * Kinds of miscellaneous level: dim, monitor trims, AFL and PFL bus levels, talkback and ident.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum MiscLevelMode
    {
        Dim,
        AltMonitorLevelTrim,
        PflMonitorLevel,

        AflBusLevel,
        PflBusLevel,

        TalkbackLevel,
        IdentLevel
    }
}
