namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// An output channel of a device; the views tell output channels from input channels by it.
    /// </summary>
    public interface IOutputChannelVm : IChannelVm
    {
    }
}
