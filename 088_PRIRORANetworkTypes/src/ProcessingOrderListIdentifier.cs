/*
 * Defines processing order list identifiers numbered implicitly from NotSet = 0, each with a
 * MenuItemHeader that spells its order with ▸ between section abbreviations.
 */
namespace PRIRORA.NetworkTypes
{
    public enum ProcessingOrderListIdentifier
    {
        [MenuItemHeader("")]
        NotSet,
        /// <summary>
        /// The A and B variants of each order share one header, so EqInsA and EqInsB both read
        /// "EQ▸INS" and the header alone does not tell which insert is meant.
        /// </summary>
        [MenuItemHeader("EQ▸INS")]
        EqInsA,
        [MenuItemHeader("EQ▸INS")]
        EqInsB,
        [MenuItemHeader("FLT▸INS")]
        FltInsB,
        [MenuItemHeader("FLT▸INS")]
        FltInsA,
        [MenuItemHeader("INS▸FLT")]
        InsAFlt,
        [MenuItemHeader("INS▸FLT")]
        InsBFlt,
        [MenuItemHeader("INS▸EQ")]
        InsAEq,
        [MenuItemHeader("INS▸EQ")]
        InsBEq,
        [MenuItemHeader("FLT▸EQ▸INS")]
        FltEqInsA,
        [MenuItemHeader("FLT▸EQ▸INS")]
        FltEqInsB,
        [MenuItemHeader("FLT▸INS▸EQ")]
        FltInsAEq,
        [MenuItemHeader("FLT▸INS▸EQ")]
        FltInsBEq,
        [MenuItemHeader("EQ▸INS▸FLT")]
        EqInsAFlt,
        [MenuItemHeader("EQ▸INS▸FLT")]
        EqInsBFlt,
        [MenuItemHeader("INS▸FLT▸EQ")]
        InsAFltEq,
        [MenuItemHeader("INS▸FLT▸EQ")]
        InsBFltEq,
        [MenuItemHeader("INS")]
        InsA,
        [MenuItemHeader("INS")]
        InsB,
        /// <summary>
        /// The six Ins1 members cover every order of Ins1, BCmp and D-EQ; the names say BusPlus
        /// where the headers say BCmp.
        /// </summary>
        [MenuItemHeader("Ins1▸BCmp▸D-EQ")]
        Ins1BusPlusDEq,
        [MenuItemHeader("Ins1▸D-EQ▸BCmp")]
        Ins1DEqBusPlus,
        [MenuItemHeader("BCmp▸Ins1▸D-EQ")]
        BusPlusIns1DEq,
        [MenuItemHeader("BCmp▸D-EQ▸Ins1")]
        BusPlusDEqIns1,
        [MenuItemHeader("D-EQ▸Ins1▸BCmp")]
        DEqIns1BusPlus,
        [MenuItemHeader("D-EQ▸BCmp▸Ins1")]
        DEqBusPlusIns1,
        /// <summary>
        /// The last four headers put spaces around ▸, unlike the others.
        /// </summary>
        [MenuItemHeader("TRK ▸ DIR ▸ FDR")]
        TrkDirFader,
        [MenuItemHeader("TRK ▸ FDR ▸ DIR")]
        TrkFaderDir,
        [MenuItemHeader("DIR ▸ FDR ▸ TRK")]
        DirFaderTrk,
        [MenuItemHeader("FDR ▸ TRK ▸ DIR")]
        FaderTrkDir,
    }
}
