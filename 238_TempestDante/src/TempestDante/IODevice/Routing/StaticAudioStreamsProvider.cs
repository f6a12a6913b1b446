/*
 * Supplies the static audio streams for a Dante device. A provider registered for the device's
 * host classification is asked first. If there is no such provider, or it returns null, default
 * streams are built from the device's audio source IOs. Providers are gathered by composition and
 * indexed once by classification.
 */
using ComponentModel = System.ComponentModel;
using Composition = System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  [ComponentModel.Composition.PartCreationPolicy(ComponentModel.Composition.CreationPolicy.Shared)]
  [ComponentModel.Composition.Export]
  internal sealed class StaticAudioStreamsProvider
  {
    private readonly System.Collections.Generic.Dictionary<Classification, IProvidesStaticStreams> m_classificationToProviders;

    [Composition.ImportingConstructor]
    private StaticAudioStreamsProvider([Composition.ImportMany] System.Collections.Generic.IEnumerable<IProvidesStaticStreams> staticStreamProviders)
    {
      // ToDictionary throws if two providers report the same classification, so at most one
      // provider may exist per classification.
      m_classificationToProviders = staticStreamProviders.ToDictionary(provider => provider.DeviceClassification, 
        provider => provider);
    }

    public Stream[] GetStaticAudioStreams(DanteDeviceDriver danteDeviceDriver)
    {
      PriroraAssert.Assert(danteDeviceDriver != null, "GetStaticAudioStreams: danteDeviceDriver is null");
      var classification = danteDeviceDriver.NetHost.Classification;

      Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information,
        0, "Getting static audio streams for {0}.", danteDeviceDriver.Name);

      if (m_classificationToProviders.TryGetValue(classification, out var provider))
      {
        var streams = provider.GetStaticStreams(danteDeviceDriver);

        // A provider can decline a device by returning null; an empty array is returned as it is.
        if (streams != null)
        {
          return streams;
        }
      }

      return BuildDefaultStaticAudioStreamsForDevice(danteDeviceDriver);
    }

    private Stream[] BuildDefaultStaticAudioStreamsForDevice(DanteDeviceDriver danteDeviceDriver)
    {
      PriroraAssert.Assert(danteDeviceDriver != null, "BuildDefaultStaticAudioStreamsForDevice: danteDeviceDriver is null");

      // Only device IOs whose address is a source and whose carried signals include the Audio flag
      // are numbered, so other IOs do not shift the channel numbers.
      var channelDrivers = danteDeviceDriver.DanteDeviceIO.Where(deviceIO => deviceIO.NetIO.Address.IsSource)
        .Where(deviceIO => deviceIO.NetIO.CarriedSignals.HasBitFlag(Signals.Audio));
      return StaticOriginStreamsBuilder.BuildOriginStreamsForChannelRange(danteDeviceDriver, channelDrivers, Signals.Audio);
    }
  }
}
