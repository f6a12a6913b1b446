/*
 * Declares a request to recompute a channel's default name.
 */
namespace PRIRORA.TempestDante.IODevice
{
    public interface ITransmittedChannel
    {
        void RefreshDefaultName();
    }
}
