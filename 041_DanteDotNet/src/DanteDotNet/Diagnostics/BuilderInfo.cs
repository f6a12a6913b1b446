/*
 * Prints client subscriptions to the console as a table. A static table definition, built once,
 * maps each column to a small extractor. Five plain columns each take one field. Two further
 * columns first pull the subscription's endpoint and then format it: one shows the network names
 * taken from its mask bits, the other its local IP endpoints. RebuildImage reports the count,
 * orders the rows by device and then by channel, and hands them to the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using PRIRORA.CmdInterp;
using ReferenceLoader;
using PRIRORA.DanteDotNet.Diagnostics;

using ObjInsp = Utils.ProcessEventArgsStubLoader;
using Log = PRIRORA.Severity.LogAggregator;

using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class BuilderInfo
    {
        /// <summary>
        /// Column order here is the printed column order; both endpoint columns read the same
        /// Addresses value and differ only in their formatter.
        /// </summary>
        static readonly DirectoryLayout<ClientSubscription> subscriptionTable =
            new DirectoryLayout<ClientSubscription>(
                new ToolboxConverter<ClientSubscription>("device", GetDeviceName),
                new ToolboxConverter<ClientSubscription>("channel", GetChannel),
                new ToolboxConverter<ClientSubscription>("status", GetStatus),
                new ToolboxConverter<ClientSubscription>("valid", GetValidity),
                new ToolboxConverter<ClientSubscription>("inst. id", GetInstanceId),
                ToolboxConverter<ClientSubscription>.UnregisterEditor<MultiNetworkEndpoint>(
                    columnName: "availability", 
                    flagExtractor: GetAvailabilityEndpoint, 
                    columnExtractor: FormatAvailability,
                    formatter: null),
                ToolboxConverter<ClientSubscription>.UnregisterEditor<MultiNetworkEndpoint>(
                    columnName: "local addresses", 
                    flagExtractor: GetLocalAddressesEndpoint, 
                    columnExtractor: FormatLocalAddresses,
                    formatter: null));

        public static void RebuildImage(ClientSubscription[] subscriptions)
        {
            var count = subscriptions.Length;
            // An empty array prints a single line and no table; a null array would throw on
            // Length.
            if (count == 0)
            {
                System.Console.WriteLine("No client subscriptions.");
                return;
            }

            System.Console.WriteLine("Client subscriptions (count: {0}):", count);
            // GroupBy keeps devices in the order their first subscription appears, and OrderBy
            // sorts channels within each device. For input B/2, A/1, B/1 the rows come out B/1,
            // B/2, A/1, so device names are not sorted.
            System.Console.WriteLine(BuilderInfo.subscriptionTable.SplitStore(
                subscriptions.GroupBy(subscription => subscription.DeviceName).SelectMany(group => 
                    group.OrderBy(subscription => subscription.Channel)),
                useStderr: false));
        }

        private static object GetDeviceName(ClientSubscription subscription)
        {
            return subscription.DeviceName;
        }

        private static object GetChannel(ClientSubscription subscription)
        {
            return subscription.Channel;
        }

        private static object GetStatus(ClientSubscription subscription)
        {
            return subscription.RxStatus;
        }

        private static object GetValidity(ClientSubscription subscription)
        {
            return ViewResolver.ConnectWindow(subscription.IsValid);
        }

        private static object GetInstanceId(ClientSubscription subscription)
        {
            return subscription.InstanceId;
        }

        private static MultiNetworkEndpoint GetAvailabilityEndpoint(ClientSubscription subscription)
        {
            return subscription.Addresses;
        }

        private static object FormatAvailability(MultiNetworkEndpoint endpoint)
        {
            // The endpoint's networks come from GetNetworks and are joined with a single space.
            return ObjInsp.DetachBookmark<PRIRORA.DanteDotNet.NetworkId>(GetNetworks(endpoint), false, false, " ");
        }

        private static MultiNetworkEndpoint GetLocalAddressesEndpoint(ClientSubscription subscription)
        {
            return subscription.Addresses;
        }

        private static object FormatLocalAddresses(MultiNetworkEndpoint endpoint)
        {
            return ObjInsp.DetachBookmark<IPEndPoint>(endpoint.Addresses, false, true, " ");
        }

        private static IEnumerable<PRIRORA.DanteDotNet.NetworkId> GetNetworks(MultiNetworkEndpoint endpoint)
        {
            // Only the two low mask bits are read: 1 yields Primary and 2 yields Secondary. A mask
            // of 3 yields both in that order, 0 yields nothing, and higher bits are ignored.
            ushort mask = endpoint.Mask;

            if ((mask & 1) != 0)
                yield return PRIRORA.DanteDotNet.NetworkId.Primary;
            if ((mask & 2) != 0)
                yield return PRIRORA.DanteDotNet.NetworkId.Secondary;
        }
    }
}
