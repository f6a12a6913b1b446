/*
 * Extension methods that sync a provider's Dante driver channels with routing channels.
 * CloseActivator pairs the routing channels picked by a range specifier, in order, with the
 * provider's routing-mapped drivers. It unmaps and disconnects drivers outside that pairing and
 * rewires drivers whose channel changed. It then refreshes names and labels, settles each affected
 * network entity's connected flag and returns the drivers it changed. ClearServer only unmaps
 * drivers and leaves connection flags alone.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
  internal static class ServerTypeGroupAttribute
  {
    #region Public Methods

    public static List<DanteDeviceIO> CloseActivator<TRoutingChannel>(this IProvidesAudioChannelDrivers audioChannelDriversProvider, DeviceChannels<TRoutingChannel> routingChannels, RangeSpecifier danteChannelRangeSpecifier)
               where TRoutingChannel: SolteRen.Routing.Channel
    {
      PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
      PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
      PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

      // The selected routing channels are materialized once, so the pairing below sees a fixed
      // sequence.
      TRoutingChannel[] _cheetahDeviceChannelsToUpdate = danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();
      // Zip stops at the shorter input. With 4 selected channels and 6 mapped drivers, only the
      // first 4 drivers are paired, and the other 2 fall into the unmap loop. ToDictionary throws
      // if one driver appears twice.
      Dictionary<DanteDeviceIO, TRoutingChannel> _storedCheetahChannels = 
          _cheetahDeviceChannelsToUpdate.Zip(audioChannelDriversProvider.RoutingMappedChannels, (c, d) => new {Cheetah = c, Channel = d})
        .ToDictionary(_keyValue => _keyValue.Channel, _keyValue => _keyValue.Cheetah);
      List<DanteDeviceIO> _allDirtyDanteDeviceMapping = new List<DanteDeviceIO>();

      // Driver channels outside the new mapping are cut loose and stop tracking label changes.
      // One already unmapped and disconnected is skipped; one that ClearServer unmapped is still
      // connected, so it is disconnected here.
      foreach(var _driverChannel in audioChannelDriversProvider.AllChannels.Where(_danteDeviceIO => !_storedCheetahChannels.ContainsKey(_danteDeviceIO) && (_danteDeviceIO.RoutingChannel != null || _danteDeviceIO.NetComponents.First().IsConnected)).ToList())
      {
        _driverChannel.RoutingChannel = null;

        // First throws if a driver has no net component.
        _driverChannel.NetComponents.First().IsConnected = false;
        (_driverChannel as INamed)?.UnregisterForLabelChanges();
 
        _allDirtyDanteDeviceMapping.Add(_driverChannel);
      }

      // Only pairs whose current routing channel differs are rewired, so drivers that are already
      // correct are neither touched nor reported.
      foreach(var _keyValue in _storedCheetahChannels.Where(_keyValue => _keyValue.Key.RoutingChannel != _keyValue.Value))
      {
        var _driverChannel = _keyValue.Key;

        _driverChannel.RoutingChannel = _keyValue.Value;
        _driverChannel.NetComponents.First().IsConnected = true;

        (_driverChannel as INamed)?.RegisterForLabelChanges();
 
        _allDirtyDanteDeviceMapping.Add(_driverChannel);
      }

      // Every named channel is refreshed, not just the changed ones.
      foreach(var _named in audioChannelDriversProvider.AllChannels.OfType<INamed>())
      {
        _named.RefreshName();
        _named.RefreshLabel();
      }

		  // Grouping by NetID keeps one entity per id. An entity shared by several changed drivers
		  // is then evaluated once.
		  foreach(var _solraLorChannel in _allDirtyDanteDeviceMapping.Select(_danteDevice=>_danteDevice.NetIO)
                                                              .GroupBy(_solraLorChannel => _solraLorChannel.NetID)
                                                              .Select(_solraLorChannels => _solraLorChannels.First()))
      {
        // The entity is marked connected only if all its sub-domains are connected, and
        // disconnected only if none are. A mix such as 2 of 4 connected leaves the flag unchanged.
        if(_solraLorChannel.SubDomains.All(_device=>_device.IsConnected))
          _solraLorChannel.IsConnected = true;
        else if(_solraLorChannel.SubDomains.All(_device => !_device.IsConnected))
          _solraLorChannel.IsConnected = false;
      }

      // The list holds the unmapped drivers first, then the newly mapped ones.
      return _allDirtyDanteDeviceMapping;

    }

    /// <summary>
    /// Returns the drivers it unmapped, so a caller can see which channels were cleared.
    /// </summary>
    static public List<DanteDeviceIO> ClearServer(this IProvidesAudioChannelDrivers audioChannelDriversProvider)
    {
      PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

      // ToList takes a snapshot before the loop clears RoutingChannel. Otherwise the lazy filter
      // would re-evaluate and the returned set would come back empty.
      var _mappedDrivers = audioChannelDriversProvider.AllChannels.Where(d => d.RoutingChannel != null).ToList();

      foreach(var _driver in _mappedDrivers)
        _driver.RoutingChannel = null;  // Note we don't do anything special with
                                        // network entity, because all our cheetah
                                        // channels are related to IO, and the
                                        // IO will get connected/disconnected appropriately
                                        // as channels come and go.

      return _mappedDrivers;
    }


    #endregion Public Methods
  }
}
