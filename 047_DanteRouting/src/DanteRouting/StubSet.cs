/*
 * Abstract base implementing IBuildsAudioRoutables: the build event is left for derived classes to
 * supply, while both query methods throw NotSupportedException when called through the interface.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting.IO;

namespace PRIRORA.DanteRouting
{
    abstract class StubSet : IBuildsAudioRoutables
    {
        public abstract event EventHandler<RoutingDeviceAudioSourcesAndDestsEventArgs> BuiltRoutableSourcesAndDests;

        bool IBuildsAudioRoutables.HasBuiltAudioRoutablesForDevice(RoutingDevice device)
        {
            throw new NotSupportedException();
        }

        bool IBuildsAudioRoutables.TryBuildRoutingObjects(RoutingDevice device)
        {
            throw new NotSupportedException();
        }
    }
}
