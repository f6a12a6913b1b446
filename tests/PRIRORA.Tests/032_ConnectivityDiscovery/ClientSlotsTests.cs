using System.Collections.Generic;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// RemoteClientSlots is the remote-client slot table (trace source "RemoteClientSlots"): each
    /// authenticated client holds the slot its connection index names.
    /// </summary>
    public class ClientSlotsTests
    {
        private static AuthenticatingSubscriberInformation Client(string ip, int? index) =>
            new AuthenticatingSubscriberInformation(ip, NetworkComponentType.LiveFrontPanel) { ConnectionIndex = index };

        [Fact]
        public void UpdateAssignsSlotsAndAnnouncesThem()
        {
            var slots = new RemoteClientSlots(4);
            var assigned = new List<int>();
            slots.ClientSlotAssignmentAdded += (s, e) => assigned.Add(e.Data.Slot);

            slots.UpdateClientSlotData(new[] { Client("10.1.1.1", 2), Client("10.1.1.2", 4) });

            Assert.Equal(new List<int> { 2, 4 }, assigned);
            Assert.Equal(2, slots.GetSlotForClientIpAddress("10.1.1.1"));
            Assert.Equal("10.1.1.2", slots.GetIpAddressforSlot(4));
            Assert.Equal(new List<int> { 1, 3 }, slots.GetFreeSlots());
        }

        [Fact]
        public void TakenSlotsDoubleAssignmentAndBadIndexesAreRefused()
        {
            var slots = new RemoteClientSlots(2);
            slots.UpdateClientSlotData(new[] { Client("10.1.1.1", 1) });

            // Slot 1 is taken; the same address cannot take a second slot; index 3 is out of range.
            slots.UpdateClientSlotData(new[] { Client("10.1.1.1", 1), Client("10.1.1.2", 1) });
            slots.UpdateClientSlotData(new[] { Client("10.1.1.1", 2) });
            Assert.Equal("10.1.1.1", slots.GetIpAddressforSlot(1));
            Assert.Null(slots.GetIpAddressforSlot(2));
            Assert.Null(slots.GetSlotForClientIpAddress("10.1.1.2"));
            Assert.Null(slots.GetIpAddressforSlot(3));

            slots.UpdateClientSlotData(new[] { Client("10.1.1.1", 3) });
            Assert.Null(slots.GetSlotForClientIpAddress("10.1.1.1"));
        }

        [Fact]
        public void ClientsNoLongerListedLoseTheirSlots()
        {
            var slots = new RemoteClientSlots(3);
            var released = new List<string>();
            slots.ClientSlotAssignmentRemoved += (s, e) => released.Add(e.Data.IpAddress);
            slots.UpdateClientSlotData(new[] { Client("10.1.1.1", 1), Client("10.1.1.2", 2) });

            // A blank address is skipped; a client without an index gives up its slot.
            slots.UpdateClientSlotData(new[] { Client(" ", 3), Client("10.1.1.2", null) });

            Assert.Equal(new List<string> { "10.1.1.2", "10.1.1.1" }, released);
            Assert.Equal(new List<int> { 1, 2, 3 }, slots.GetFreeSlots());
        }
    }
}
