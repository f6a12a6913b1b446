/*
 * Contract for a source of a device's static streams, tagged with the device classification it
 * covers.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing.Construction
{
    public interface IProvidesStaticStreams
    {
        Classification DeviceClassification { get; }

        Stream[] GetStaticStreams(DanteDeviceDriver danteDeviceDriver);
    }
}
