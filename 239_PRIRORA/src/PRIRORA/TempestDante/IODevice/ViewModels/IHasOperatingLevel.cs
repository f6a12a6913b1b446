/*
 * Exposes a get-only OperatingLevel typed by IOperatingLevel, declared in this same namespace.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasOperatingLevel
    {
        IOperatingLevel OperatingLevel { get; }
    }
}
