using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class NetworkTests
    {
        [Fact]
        public void SnapshotAddressesMapOntoTheHostsRegisteredNow()
        {
            NetManager net = NetManager.Instance;
            var before = new Host(new HostID(0x5A01), "Snapshot stage");
            net.Domains.Register(before);
            Snapshot snapshot = net.Snapshotter.GetCurrentSnapshot(out ulong time);
            net.Domains.Deregister(before.Address);
            var after = new Host(new HostID(0x5A02), "SNAPSHOT STAGE");
            net.Domains.Register(after);

            HostsResolver resolver = Singleton<HostsResolver>.Instance;
            SnapshottedHost[] hosts = resolver.ResolveHostsInSnapshot(snapshot);
            var channel = new Address(before.Address.HostID, 1, 2);

            Assert.True(time > 0);
            Assert.Equal(new Address(after.Address.HostID, 1, 2), resolver.GetRegisteredAddress(hosts, channel));
            Assert.Equal(after.Address.HostID, resolver.GetRegisteredHostId(hosts, before.Address.HostID));
            net.Domains.Deregister(after.Address);
            hosts = resolver.ResolveHostsInSnapshot(snapshot);
            Assert.True(resolver.GetRegisteredAddress(hosts, channel).IsFullyMasked);
            Assert.Equal(new HostID(0x5A99), resolver.GetRegisteredHostId(hosts, new HostID(0x5A99)));
        }

        [Fact]
        public void DomainsShareASampleRateOnlyWhenTheirHostsDo()
        {
            NetManager net = NetManager.Instance;
            var first = new Host(new HostID(0x5B01), "Rate A") { AudioSampleRate = SampleRate.Rate48000 };
            var second = new Host(new HostID(0x5B02), "Rate B") { AudioSampleRate = SampleRate.Rate48000 };
            net.Domains.Register(first, second);
            try
            {
                Assert.Equal(SampleRate.Rate48000, net.GetCommonAudioSampleRate(new Domain[] { first, second }));
                second.AudioSampleRate = SampleRate.Rate96000;
                Assert.Equal(SampleRate.NoSampleRate, net.GetCommonAudioSampleRate(new Domain[] { first, second }, out SampleRate[] rates));
                Assert.Equal(new[] { SampleRate.Rate48000, SampleRate.Rate96000 }, rates);
                Assert.True(first.Address.IsHostOnline());
            }
            finally
            {
                net.Domains.Deregister(first.Address, second.Address);
            }

            Assert.False(first.Address.IsHostOnline());
        }

        /// <summary>
        /// The audio server's "Load initial SolraLor snapshot" step: the first signal loads the
        /// snapshot of the hosts registered then (those following snapshot loads are told), a later
        /// one loads nothing.
        /// </summary>
        [Fact]
        public void TheInitialSnapshotIsLoadedOnceWhenTheStartSignalsIt()
        {
            NetManager net = NetManager.Instance;
            int loads = 0;
            EventHandler<EventArgs> counter = (sender, e) => loads++;
            net.Snapshotter.LoadedSnapshot += counter;
            try
            {
                net.SignalReadyToLoadInitialSolraLorSnapshot(this);
                net.SignalReadyToLoadInitialSolraLorSnapshot(this);
            }
            finally
            {
                net.Snapshotter.LoadedSnapshot -= counter;
            }

            Assert.Equal(1, loads);
        }
    }
}
