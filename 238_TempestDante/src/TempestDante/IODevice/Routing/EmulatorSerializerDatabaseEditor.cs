/*
 * Supplies the static streams for a Dante device driver. A provider that matches the host's
 * classification is tried first. If no provider matches, or the matching one returns null, streams
 * are built by StaticOriginStreamsBuilder from the driver's source IO that carries audio. The part
 * is shared, so one provider dictionary serves every driver.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class EmulatorSerializerDatabaseEditor
    {
        private readonly StaticOriginStreamsBuilder staticStreamsBuilder;

        private readonly
            Dictionary<Classification, IProvidesStaticStreams> staticStreamsProviders;

        [ImportingConstructor]
        private EmulatorSerializerDatabaseEditor(
            StaticOriginStreamsBuilder staticStreamsBuilder,
            [ImportMany] IEnumerable <IProvidesStaticStreams> staticStreamsProviders)
        {
            this.staticStreamsBuilder = staticStreamsBuilder;
            // ToDictionary throws ArgumentException if two imported providers report the same
            // DeviceClassification. That makes one provider per classification a precondition of
            // composition.
            this.staticStreamsProviders = staticStreamsProviders.ToDictionary(static provider => provider.DeviceClassification, static provider => provider);
        }

        public Stream[] EnableQueue(DanteDeviceDriver driver)
        {
            var host = driver.NetHost;

            PRIRORA.TempestDante.IODevice.Routing.Tracing.TraceSource.TraceEvent(TraceEventType.Information, default,
                "Getting static audio streams for {0}.", driver.Name);

            // Use the provider for the host's classification, if any.
            if (staticStreamsProviders.TryGetValue(host.Classification, out var provider))
            {
                var streams = provider.GetStaticStreams(driver);
                // Null means the provider declines, and the code falls through to the builder. An
                // empty array is not null, so it is returned as is and no streams are built.
                if (streams is not null) return streams;
            }

            // Reached when no provider is keyed to this classification or the provider returned
            // null.
            return BuildStaticStreams(driver);
        }

        private Stream[] BuildStaticStreams(DanteDeviceDriver driver)
        {
            // Select the source io carrying audio.
            var io = driver.DanteDeviceIO
                .Where(static deviceIO => deviceIO.NetIO.Address.IsSource)
                .Where(static deviceIO => deviceIO.NetIO.CarriedSignals.HasBitFlag(Signals.Audio));

            // Build the origin streams for the audio channels.
            var streams = staticStreamsBuilder.BuildOriginStreamsForChannelRange(driver, io,
                Signals.Audio);

            return streams;
        }
    }
}
