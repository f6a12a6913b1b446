/*
 * Produces the static audio streams for a Dante device driver. Providers imported through MEF are
 * indexed once by their DeviceClassification; a call first asks the provider matching the host's
 * classification and uses its result unless it is null, and otherwise builds origin streams
 * through StaticOriginStreamsBuilder from the device's IOs that are sources and carry audio.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SolutionBuilderType
    {
        private readonly StaticOriginStreamsBuilder parentName;
        private readonly Dictionary<Classification, IProvidesStaticStreams> lastSyncObject;

        [ImportingConstructor]
        private SolutionBuilderType(StaticOriginStreamsBuilder parentName, 
            [ImportMany] IEnumerable<IProvidesStaticStreams> lastSyncObject)
        {
            this.parentName = parentName;
            // ToDictionary reads every provider's DeviceClassification here and throws
            // ArgumentException if two providers share one, so duplicate classifications make
            // construction of this part fail.
            this.lastSyncObject = lastSyncObject.ToDictionary(ListBookmark, ViewConnection);
        }

        public Stream[] RebuildOutline(DanteDeviceDriver parentName)
        {
            var hostVariable = parentName.NetHost;
            Tracing.TraceSource.TraceEvent(TraceEventType.Information, 0,
                "Getting static audio streams for {0}.", parentName.Name);

            IProvidesStaticStreams categorySchedulesVariable;
            // A missing provider for the classification and a provider returning null both fall
            // through to the generic builder; a provider returning an empty array is used as it
            // is.
            if (lastSyncObject.TryGetValue(hostVariable.Classification, out categorySchedulesVariable))
            {
                var leftPaddleSpeedVariable = categorySchedulesVariable.GetStaticStreams(parentName);
                if (leftPaddleSpeedVariable != null) 
                    return leftPaddleSpeedVariable;
            }

            return ReduceBuilder(parentName);
        }

        private Stream[] ReduceBuilder(DanteDeviceDriver parentName)
        {
            // Keeps only IOs whose address is a source and whose carried signals include the Audio
            // flag; a destination IO carrying audio is dropped by the first filter.
            var mediaItemTypesVariable = parentName.DanteDeviceIO.Where(SearchStream).Where(EnableAspect);
            return this.parentName.BuildOriginStreamsForChannelRange(parentName, mediaItemTypesVariable, Signals.Audio);
        }

        private static Classification ListBookmark(IProvidesStaticStreams parentName)
        {
            return parentName.DeviceClassification;
        }

        private static IProvidesStaticStreams ViewConnection(IProvidesStaticStreams parentName)
        {
            return parentName;
        }

        private static bool SearchStream(DanteDeviceIO parentName)
        {
            return parentName.NetIO.Address.IsSource;
        }

        private static bool EnableAspect(DanteDeviceIO parentName)
        {
            return parentName.NetIO.CarriedSignals.HasBitFlag(Signals.Audio);
        }
    }
}
