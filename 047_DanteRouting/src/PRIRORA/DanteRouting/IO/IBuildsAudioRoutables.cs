/*
 * Contract for checking whether a routing device has audio routables and for trying to build them.
 */
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteRouting.IO
{
    public interface IBuildsAudioRoutables
    {
        bool HasBuiltAudioRoutablesForDevice(RoutingDevice routingDevice);
        bool TryBuildRoutingObjects(RoutingDevice routingDevice);
    }
}
