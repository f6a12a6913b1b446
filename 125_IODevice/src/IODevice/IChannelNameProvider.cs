/*
 * Returns a channel's name as a string for a given integer index.
 */
namespace PRIRORA.IODevice
{
    public interface IChannelNameProvider
    {
        string GetChannelName(int index);
    }
}
