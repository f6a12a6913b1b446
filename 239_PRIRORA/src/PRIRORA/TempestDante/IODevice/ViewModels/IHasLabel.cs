/*
 * Exposes a get-only string Label; the interface places no constraint on null or empty values.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasLabel
    {
        string Label { get; }
    }
}
