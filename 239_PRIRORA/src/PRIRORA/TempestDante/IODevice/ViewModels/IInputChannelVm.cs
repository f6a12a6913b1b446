namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// An input channel of a device; the views tell input channels from output channels by it.
    /// </summary>
    public interface IInputChannelVm : IChannelVm
    {
    }
}
