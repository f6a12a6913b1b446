/*
 * Lists the three batch ownership choices: own, take or release all.
 */
namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    internal enum OwnershipBatchOption
    {
        OwnAll,
        TakeAll,
        ReleaseAll
    }
}
