using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;
using static PRIRORA.SolraLor.SignalsExtensions;
using Stream = PRIRORA.RoutingEngine.Streaming.Stream;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  /// <summary>
  /// One shared instance per container, so the provider map is built only once.
  /// </summary>
  [PartCreationPolicy( CreationPolicy.Shared )]
  [Export]
  internal sealed class StaticAudioStreamsFactory
  {
    private readonly Dictionary<Classification, IProvidesStaticStreams> staticStreamProviders;

    [ImportingConstructor]
    private StaticAudioStreamsFactory( [ImportMany] IEnumerable<IProvidesStaticStreams> providers )
    {
      // ToDictionary throws if two imported providers report the same DeviceClassification. Every
      // imported provider must therefore have a distinct classification.
      this.staticStreamProviders = providers.ToDictionary( provider => provider.DeviceClassification, provider => provider );
    }

    /// <summary>
    /// Retrieve all routable static streams (both source and destinations) for the specified device.
    /// </summary>
    /// <param name="danteDeviceDriver">The device for which to retrieve native static (that is, not port mapped) routable device streams.</param>
    /// <returns>The statically defined streams.</returns>
    public Stream[] GetStaticAudioStreams( DanteDeviceDriver danteDeviceDriver )
    {
      PriroraAssert.Assert( danteDeviceDriver != null, "GetStaticAudioStreams: danteDeviceDriver is null" );

      var host = danteDeviceDriver.NetHost;
      Tracing.TraceSource.TraceEvent( TraceEventType.Information, 0, "Getting static audio streams for {0}.", danteDeviceDriver.Name );
      // A provider that exists but returns null falls through to the default builder. This also
      // happens when no provider matches the host's classification.
      if ( this.staticStreamProviders.TryGetValue( host.Classification, out var provider ) )
      {
        var streams = provider.GetStaticStreams( danteDeviceDriver );
        if ( streams != null )
          return streams;
      }

      return BuildDefaultStaticAudioStreamsForDevice( danteDeviceDriver );
    }

    /// <summary>
    /// A default static audio stream maker.
    /// </summary>
    /// <param name="danteDeviceDriver">The device for which to create audio streams.</param>
    /// <returns>Device audio streams.</returns>
    private Stream[] BuildDefaultStaticAudioStreamsForDevice( DanteDeviceDriver danteDeviceDriver )
    {
      PriroraAssert.Assert( danteDeviceDriver != null, "BuildDefaultStaticAudioStreamsForDevice: danteDeviceDriver is null" );

      // Only IO that is a source and carries the audio bit is passed on. IO carrying audio plus
      // other signals still qualifies, since this checks one flag and not equality.
      var deviceIoes = danteDeviceDriver.DanteDeviceIO.Where( deviceIO => deviceIO.NetIO.Address.IsSource )
                                        .Where( deviceIO => deviceIO.NetIO.CarriedSignals.HasBitFlag( Signals.Audio ) );

      return StaticOriginStreamsBuilder.BuildOriginStreamsForChannelRange( danteDeviceDriver, deviceIoes, Signals.Audio );
    }
  }
}
