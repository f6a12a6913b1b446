/*
 * Defines two values by declaration order: Mute = 0 and User = 1.
 */
namespace PRIRORA.NetworkTypes
{
    public enum MasterTileMuteUserMode
    {
        Mute,
        User,
    }
}
