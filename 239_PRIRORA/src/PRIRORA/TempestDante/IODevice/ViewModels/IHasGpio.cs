/*
 * Exposes a get-only Gpio property typed by the IGpioVm interface.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasGpio
    {
        IGpioVm Gpio { get; }
    }
}
