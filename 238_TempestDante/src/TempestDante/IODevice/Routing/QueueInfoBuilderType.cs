/*
 * Abstract base implementing IProvidesStaticStreams in which DeviceClassification and
 * GetStaticStreams both throw NotSupportedException on every call, whatever driver is passed.
 */
using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal abstract class QueueInfoBuilderType : IProvidesStaticStreams
    {
        protected QueueInfoBuilderType() { }

        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public Classification DeviceClassification
        {
            // Any code that reads the classification through this implementation, such as building
            // a lookup keyed by it, fails here.
            get { throw new NotSupportedException(); }
        }

        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public Stream[] GetStaticStreams(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }
    }
}
