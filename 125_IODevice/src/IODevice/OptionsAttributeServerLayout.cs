/*
 * Exposes only an enumerable sequence of PluginTypeServerLayout items.
 */
namespace PRIRORA.IODevice
{
    using System.Collections.Generic;

    public interface OptionsAttributeServerLayout
    {
        IEnumerable<PluginTypeServerLayout> DeviceIOCollections { get; }
    }
}
