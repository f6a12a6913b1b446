/*
 * Implements IProvidesStaticStreams with a classification getter and a stream lookup that both
 * throw NotSupportedException.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    internal abstract class StaticStreamsProviderBase : IProvidesStaticStreams
    {
        protected StaticStreamsProviderBase()
        {
        }

        public Classification DeviceClassification
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Neither member is virtual, so a derived type goes through these bodies unless it
        /// re-implements the interface.
        /// </summary>
        public RoutingEngine.DeviceStreamRegistryTree[] GetStaticStreams(
            DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }
    }
}
