/*
 * Contract for an object bound to one device through UnregisterDialog.
 */
namespace PRIRORA.IODevice.GenericControl
{
    public interface SymbolStreamServerLayout
    {
        DeviceOptionsServerLayout UnregisterDialog { get; set; }
    }
}
