using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  /// <summary>
  /// Tracks which devices have routables registered and maps each of their TX and RX channels to
  /// the object built for it. All three collections are read and changed only under syncRoot.
  /// </summary>
  internal sealed class RoutableAudioSourcesAndDestsAutoBuilder
  {
    private readonly object                                              syncRoot          = new object();
    /// <summary>
    /// A device is present here only while its channel maps hold entries built for it; this set is
    /// what makes building and tear-down run at most once per device.
    /// </summary>
    private readonly HashSet<RoutingDevice>                              registeredDevices = new HashSet<RoutingDevice>();
    private readonly Dictionary<TxChannel, NetworkTokenToolboxSite>      audioSources      = new Dictionary<TxChannel, NetworkTokenToolboxSite>();
    private readonly Dictionary<RxChannel, ActivityConverterToolboxSite> audioDests        = new Dictionary<RxChannel, ActivityConverterToolboxSite>();

    public RoutableAudioSourcesAndDestsAutoBuilder()
    {
    }

    private static readonly SeverityTraceSource Tracer = new SeverityTraceSource( "RoutableAudioSourcesAndDestsAutoBuilder" );

    /// <summary>
    /// Hook up event handlers to Device create and destroy.
    /// </summary>
    public void Initialise()
    {
      Devices.DeviceCreated   += OnDeviceCreated;
      Devices.DeviceDestroyed += OnDeviceDestroyed;
    }

    /// <summary>
    /// Determines whether routable objects have been registered against the given device.
    /// </summary>
    /// <param name="device">The device to check.</param>
    /// <returns>True if routable objects exist for the device.</returns>
    public bool HasRoutingObjects( RoutingDevice device )
    {
      PriroraAssert.Assert( device != null );
      lock ( syncRoot )
        return registeredDevices.Contains( device );
    }

    /// <summary>
    /// Gets all routable objects associated with the given device.
    /// </summary>
    /// <param name="device">The RoutingDevice for which to fetch channels.</param>
    /// <param name="txRoutables">The device's TX routable objects.</param>
    /// <param name="rxRoutables">The device's RX routable objects.</param>
    /// <returns>True if objects are fetched.</returns>
    public bool TryGetRoutingObjects( RoutingDevice                                device,
                                      out Dictionary<TxChannel, IDanteAudioSource> txRoutables,
                                      out Dictionary<RxChannel, IDanteAudioDest>   rxRoutables )
    {
      lock ( syncRoot )
      {
        // The lock on syncRoot is re-entered here and in GetAudioSource and GetAudioDest, which is
        // allowed because C# lock is re-entrant on the same thread. This keeps the check and both
        // lookups consistent with each other.
        if ( HasRoutingObjects( device ) )
        {
          // ToDictionary throws if a channel occurs twice in AllChannels. A channel with no
          // registered object maps to null rather than being left out.
          txRoutables = device.DeviceTxChannels.AllChannels.ToDictionary( channel => channel, GetAudioSource );
          rxRoutables = device.DeviceRxChannels.AllChannels.ToDictionary( channel => channel, GetAudioDest );
          return true;
        }

        txRoutables = null;
        rxRoutables = null;
        return false;
      }
    }

    /// <summary>
    /// Gets the TX routable object associated with the given channel if one has been created.
    /// </summary>
    /// <param name="channel">The channel for which to fetch a routable object.</param>
    /// <returns>The routable object associated with the given channel, or null if none exists.</returns>
    public IDanteAudioSource GetAudioSource( TxChannel channel )
    {
      PriroraAssert.Assert( channel != null );
      lock ( syncRoot )
        return audioSources.TryGetValueOrDefault( channel, null );
    }

    /// <summary>
    /// Gets the RX routable object associated with the given channel if one has been created.
    /// </summary>
    /// <param name="channel">The channel for which to fetch a routable object.</param>
    /// <returns>The routable object associated with the given channel, or null if none exists.</returns>
    public IDanteAudioDest GetAudioDest( RxChannel channel )
    {
      PriroraAssert.Assert( channel != null );
      lock ( syncRoot )
        return audioDests.TryGetValueOrDefault( channel, null );
    }

    /// <summary>
    /// Raised when a device has been created to which source and destination entities should be created.
    /// The device in question might not yet have been fully initialised. Hence, the
    /// RoutingDevice.HasValidChannelsChanged event must be monitored.
    /// </summary>
    /// <param name="sender">The sending object.</param>
    /// <param name="e">Event arguments, including the created device.</param>
    private void OnDeviceCreated( object sender, RoutingDeviceEventArgs e )
    {
      // Subscribe before the first build attempt, so that a device whose channels become valid
      // later is still picked up.
      e.RoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
      TryBuildRoutingObjects( e.RoutingDevice );
    }

    /// <summary>
    /// Raised when a device is destroyed to which source and destination entities exist. The
    /// corresponding objects should be removed.
    /// </summary>
    /// <param name="sender">The sending object.</param>
    /// <param name="e">Event arguments, including the destroyed device.</param>
    private void OnDeviceDestroyed( object sender, RoutingDeviceEventArgs e )
    {
      // Tear down while the channel lists can still be enumerated, then unsubscribe. Otherwise a
      // late validity change could rebuild routables for a device already destroyed.
      TearDownDeviceRoutingObjects( e.RoutingDevice );
      e.RoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
    }

    /// <summary>
    /// Occasionally, channel information from the network for a particular device is not available during the
    /// device creation phase. In that case, the creation of routables is postponed until such a time as the
    /// device is fully initialised and hence has valid channel information.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event arguments.</param>
    private void OnHasValidChannelsChanged( object sender, EventArgs e )
    {
      // Events from senders that are not RoutingDevice are ignored.
      if ( sender is RoutingDevice device )
      {
        // Losing valid channels removes the routables. Regaining them builds a fresh set, since
        // tear-down also removed the device from registeredDevices.
        if ( device.HasValidChannels )
          TryBuildRoutingObjects( device );
        else
          TearDownDeviceRoutingObjects( device );
      }
    }

    /// <summary>
    /// Attempts to manufacture routable objects to act as a audio sources and destinations. Should the
    /// supplied device not have valid channel information, nothing will be done.
    /// </summary>
    /// <param name="device">The device whose channels for which routables should be made.</param>
    /// <returns>True if routables were registered against the device.</returns>
    public bool TryBuildRoutingObjects( RoutingDevice device )
    {
      PriroraAssert.Assert( device != null );
      Tracer.TraceEvent( TraceEventType.Information, 0, $"{nameof( TryBuildRoutingObjects )} called for {device}." );

      // Checked outside the lock, so the channel lists read below are assumed to stay valid for
      // the rest of the call.
      if ( !device.HasValidChannels )
        return false;

      lock ( syncRoot )
      {
        // A second build for the same device returns false and leaves the existing objects
        // untouched. This covers both the creation event and a validity change firing for the same
        // device.
        if ( registeredDevices.Contains( device ) )
        {
          Tracer.TraceEvent( TraceEventType.Information, 0, $"Routables have already been registered against {device}." );
          return false;
        }

        Tracer.TraceEvent( TraceEventType.Information, 0, $"Registering routables against {device}." );
        // The indexer overwrites any entry already present for a channel instead of throwing.
        foreach ( var txChannel in device.DeviceTxChannels.AllChannels )
          audioSources[txChannel] = new NetworkTokenToolboxSite( txChannel );

        foreach ( var rxChannel in device.DeviceRxChannels.AllChannels )
          audioDests[rxChannel] = new ActivityConverterToolboxSite( rxChannel );

        registeredDevices.Add( device );
      }

      return true;
    }

    /// <summary>
    /// Should a device be deleted from the network or otherwise removed, this will cause
    /// the channels associated with that device to be destroyed and hence no longer routable.
    /// </summary>
    /// <param name="device">The device for which to delete routable channels.</param>
    private void TearDownDeviceRoutingObjects( RoutingDevice device )
    {
      PriroraAssert.Assert( device != null );
      Tracer.TraceEvent( TraceEventType.Information, 0, $"{nameof( TearDownDeviceRoutingObjects )} called for {device}" );

      lock ( syncRoot )
      {
        if ( !registeredDevices.Contains( device ) )
          return;

        // The device is unregistered first, even when some channel entries are kept below. A later
        // build will therefore replace those entries.
        registeredDevices.Remove( device );
        foreach ( var txChannel in device.DeviceTxChannels.AllChannels )
        {
          // An entry is removed only when ConnectDomain with a null domain returns true. Otherwise
          // it stays in the map. A channel with no entry passes null as the object.
          if ( NetworkTokenToolboxSite.ConnectDomain( audioSources.TryGetValueOrDefault( txChannel, null ), null ) )
            audioSources.Remove( txChannel );
        }

        foreach ( var rxChannel in device.DeviceRxChannels.AllChannels )
        {
          if ( ActivityConverterToolboxSite.ConnectDomain( audioDests.TryGetValueOrDefault( rxChannel, null ), null ) )
            audioDests.Remove( rxChannel );
        }
      }
    }
  }
}
