/*
 * Prints a console table of routing devices, one row per device, built from a static column set
 * that is created once and reused on every call. The table gets two column arrays; the showVerbose
 * flag is handed to Tabulate along with the devices. Most cells read a device property directly.
 * Cells that depend on status a device may not have reported yet go through helper methods that
 * return null instead of dereferencing a missing status. Yes/no flags are shown through
 * ToYNString, and unsupported features show "n/s".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
   /// <summary>
   /// The class is static and is only used through its static method, so the analyzer warning about
   /// internal classes that are never instantiated is suppressed here.
   /// </summary>
   [SuppressMessage("Microsoft.Performance",
                    "CA1812:AvoidUninstantiatedInternalClasses")]
   internal static class BookmarkList
   {
      /// <summary>
      /// Built once in the static initializer and shared by all calls, so changing a column changes
      /// every printout. The Build columns take two steps, a selector from the device to a
      /// sub-object and a formatter from that sub-object to the cell value. The lambdas are cast to
      /// explicit Func types so the generic intermediate type is fixed. "caps. est." stays empty
      /// until CapabilitiesQueried is true, so a default timestamp is never printed. Loopback and
      /// RTP print "n/s" when the device lacks support, and only otherwise show whether the feature
      /// is enabled.
      /// </summary>
      private static readonly Tabulator<RoutingDevice> table = new Tabulator<RoutingDevice>(
         new ColumnDefinition<RoutingDevice>[]
         {
            new ColumnDefinition<RoutingDevice>("name", d => d.Names),
            new ColumnDefinition<RoutingDevice>("online", d => d.IsOnline.ToYNString()),
            new ColumnDefinition<RoutingDevice>("state", d => d.State),
            new ColumnDefinition<RoutingDevice>("TX", d => d.TxChannelCount),
            new ColumnDefinition<RoutingDevice>("RX", d => d.RxChannelCount)
         },
         new ColumnDefinition<RoutingDevice>[]
         {
            new ColumnDefinition<RoutingDevice>(
                                                "DAPI resource ID",
                                                d => d.DapiResourceId),
            ColumnDefinition<RoutingDevice>.Build(
                                                   "pri IP address",
                                                   (Func<RoutingDevice, PerNetworkResources<DeviceConnection>>) (d => d.NetworkInterfacesHandler.Connections),
                                                   (Func<PerNetworkResources<DeviceConnection>, object>) (r => GetIpAddress(r, NetworkId.Primary))),
            ColumnDefinition<RoutingDevice>.Build(
                                                   "sec IP address",
                                                   (Func<RoutingDevice, PerNetworkResources<DeviceConnection>>) (d => d.NetworkInterfacesHandler.Connections),
                                                   (Func<PerNetworkResources<DeviceConnection>, object>) (r => GetIpAddress(r, NetworkId.Secondary))),
            ColumnDefinition<RoutingDevice>.Build(
                                                   "sample rate",
                                                   (Func<RoutingDevice, DeviceSampleRateHandler>) (d => d.SampleRateHandler),
                                                   GetSampleRate),
            new ColumnDefinition<RoutingDevice>(
                                                "ready",
                                                d => d.RoutingReadyHandler.RoutingIsReady.ToYNString()),
            new ColumnDefinition<RoutingDevice>(
                                                "chans valid",
                                                d => d.HasValidChannels.ToYNString()),
            new ColumnDefinition<RoutingDevice>(
                                                "loopback",
                                                d => !d.SupportsLoopback ?
                                                        "n/s" :
                                                        d.LoopbackIsEnabled.ToYNString()),
            new ColumnDefinition<RoutingDevice>(
                                                "RTP",
                                                d => !d.SupportsRtp ?
                                                        "n/s" :
                                                        d.RtpIsEnabled.ToYNString()),
            new ColumnDefinition<RoutingDevice>("unlicensed", d => d.Unlicensed.ToYNString()),
            new ColumnDefinition<RoutingDevice>("proto. ver", d => d.ProtocolVersion),
            new ColumnDefinition<RoutingDevice>("opens", d => d.OpenAttemptsCount),
            new ColumnDefinition<RoutingDevice>("caps. est.",
                                                d => d.CapabilitiesQueried ?
                                                        d.CapabilitiesEstablishedTime.ToString(
                                                           System.Globalization.CultureInfo.CurrentCulture) :
                                                        String.Empty),
            new ColumnDefinition<RoutingDevice>(
                                                "error",
                                                d => d.ErrorCausingErrorStateAsString),
            new ColumnDefinition<RoutingDevice>(
                                                "error action",
                                                d => d.ActionDuringErrorAsString),
            ColumnDefinition<RoutingDevice>.Build(
                                                   "pref. master",
                                                   (Func<RoutingDevice, DeviceClockingStatusHandler>) (d => d.ClockingStatusHandler),
                                                   GetPreferredMaster),
            ColumnDefinition<RoutingDevice>.Build(
                                                   "sync to ext.",
                                                   (Func<RoutingDevice, DeviceClockingStatusHandler>) (d => d.ClockingStatusHandler),
                                                   GetClockSource)
         });

      /// <summary>
      /// LatestStatus is read once into a local, so the null check and the CurrentRate read use the
      /// same object. A handler that has no status yet gives a null cell instead of throwing.
      /// </summary>
      private static Object GetSampleRate(DeviceSampleRateHandler h)
      {
         DeviceSampleRateStatus status = h.LatestStatus;
         return status == null ? (Object) null : status.CurrentRate;
      }

      /// <summary>
      /// Same pattern as GetSampleRate: a null LatestStatus yields a null cell, and otherwise the
      /// preferred-master value from that one status snapshot is returned.
      /// </summary>
      private static Object GetPreferredMaster(DeviceClockingStatusHandler h)
      {
         ClockingStatus status = h.LatestStatus;
         return status == null ? (Object) null : status.PreferredMaster;
      }

      /// <summary>
      /// Returns the clock source from a single read of LatestStatus, or null while no clocking
      /// status has arrived.
      /// </summary>
      private static Object GetClockSource(DeviceClockingStatusHandler h)
      {
         ClockingStatus status = h.LatestStatus;
         return status == null ? (Object) null : status.ClockSource;
      }

      /// <summary>
      /// Checks three levels before reading the address: the network has a resource, the connection
      /// is not null, and its RemoteInterfaceStatus is not null. Any missing level yields null, so
      /// a device with only a primary connection shows an empty secondary IP cell.
      /// </summary>
      private static Object GetIpAddress(PerNetworkResources<DeviceConnection> r, NetworkId networkId)
      {
         // HasResourceForNetwork is checked first so the indexer below is only used for a network
         // that has an entry.
         if (!r.HasResourceForNetwork(networkId)) return null;

         DeviceConnection c = r[networkId];
         return c == null || c.RemoteInterfaceStatus == null ? (Object) null : c.RemoteInterfaceStatus.IpAddress;
      }

      /// <summary>
      /// Writes the whole formatted table in one Console.WriteLine, using the shared column set and
      /// passing showVerbose through to Tabulate.
      /// </summary>
      public static void RegisterTreeNode(IEnumerable<RoutingDevice> devices, Boolean showVerbose)
      {
         Console.WriteLine(table.Tabulate(devices, showVerbose));
      }
   }
}
