/*
 * Defines two values by declaration order: MuteOnly = 0 and MuteUser = 1.
 */
namespace PRIRORA.NetworkTypes
{
    public enum MasterTileMuteOrMuteUserMode
    {
        MuteOnly,
        MuteUser,
    }
}
