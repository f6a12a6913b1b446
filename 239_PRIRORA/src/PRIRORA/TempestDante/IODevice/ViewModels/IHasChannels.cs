/*
 * Exposes a get-only Channels property typed by the IChannelsVm interface.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasChannels
    {
        IChannelsVm Channels { get; }
    }
}
