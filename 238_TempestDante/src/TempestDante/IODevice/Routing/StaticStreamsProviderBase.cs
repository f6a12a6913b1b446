/*
 * Implements the static-streams provider contract as an abstract base in which both the device
 * classification getter and GetStaticStreams throw NotSupportedException on every call; its
 * constructor is protected, so only derived types create instances.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal abstract class StaticStreamsProviderBase : IProvidesStaticStreams
    {
        protected StaticStreamsProviderBase()
        {}

        public Classification DeviceClassification
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public Stream[] GetStaticStreams(DanteDeviceDriver danteDeviceDriver) 
        {
            throw new NotSupportedException();
        }
    }
}
