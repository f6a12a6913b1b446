using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceOfflineSetupRemote
{
    /// <summary>
    /// The client side of the offline setup service: its callback turns the service's notifications
    /// into events. Under Mono a two-way callback over WCF times out, so the notifications are
    /// delivered through the callback contract directly, as WCF would deliver them.
    /// </summary>
    public class OfflineSetupServiceCallbackTests
    {
        [Fact]
        public void EachNotificationOfTheServiceArrivesAsItsOwnEvent()
        {
            var callback = new OfflineSetupServiceCallback();
            IOfflineSetupServiceCallback service = callback;
            var heard = new List<string>();
            callback.CollectionUpdated += (s, e) => heard.Add("collection");
            callback.NewConfigurationPrepared += (s, e) => heard.Add("prepared " + e.OfflineDevice.Uid);
            callback.ConfigurationUpdated += (s, e) => heard.Add("updated " + e.OfflineDevice.Uid);
            callback.ConfigurationDeleted += (s, e) => heard.Add("deleted " + e.IntValue);

            service.HandleNewConfigurationPrepared(new OfflineDevice(7, null, null, new HostID(0x1207), false, false));
            service.HandleConfigurationUpdated(new OfflineDevice(9, null, null, new HostID(0x1209), true, true));
            service.HandleConfigurationDeleted(ushort.MaxValue);
            service.HandleCollectionUpdated();

            Assert.Equal(new[] { "prepared 7", "updated 9", "deleted 65535", "collection" }, heard);
        }

        [Fact]
        public void HandlersAddedFromSeveralThreadsAtOnceAreAllKeptAndARemovedOneHearsNoMore()
        {
            var callback = new OfflineSetupServiceCallback();
            int calls = 0;
            var handlers = Enumerable.Range(0, 200).Select(i => (EventHandler)((s, e) => System.Threading.Interlocked.Increment(ref calls))).ToArray();

            Parallel.ForEach(handlers, handler => callback.CollectionUpdated += handler);
            ((IOfflineSetupServiceCallback)callback).HandleCollectionUpdated();
            var all = calls;
            Parallel.ForEach(handlers.Skip(1), handler => callback.CollectionUpdated -= handler);
            calls = 0;
            ((IOfflineSetupServiceCallback)callback).HandleCollectionUpdated();

            Assert.Equal(200, all);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void TheServiceContractCallsBackThroughTheCallbackContract()
        {
            var contract = ContractDescription.GetContract(typeof(IOfflineSetupService));

            Assert.Equal(typeof(IOfflineSetupServiceCallback), contract.CallbackContractType);
            Assert.Contains(contract.Operations, o => o.Name == "SubscribeCallback");
        }
    }
}
