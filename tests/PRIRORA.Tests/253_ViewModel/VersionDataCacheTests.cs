using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel.Versioning;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The console's version cache (253's ConsoleVersionDataCache, as the broadcast console's cache
    /// fills it) on 246's VersionDataCache, and the table an updater builds from it.
    /// </summary>
    public class VersionDataCacheTests
    {
        /// <summary>An updater of the console's components: what an updater derives, its type.</summary>
        private sealed class ConsoleComponentsUpdater : Updater
        {
            public ConsoleComponentsUpdater(VersionDataCache cache) : base(cache) { }

            public override Type VersionedComponentType => typeof(VersionedComponent);

            protected override void ConfigureAssignerControls() { }

            public override void DoUpdate(VersionedComponentSpecifier specifier) { }
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static VersionData Version(string name, string current, bool updateRequired = false, int card = 0)
        {
            return new VersionData(name, current, "2.0", "status", updateRequired, card: card);
        }

        [Fact]
        public void ReceivedVersionsRaiseTheChangeOnlyWhenTheListDiffers()
        {
            var cache = new BroadcastVersionDataCache();
            int changes = 0;
            cache.DataChanged += (sender, e) => changes++;

            cache.ProcessReceivedVersions(VersionedComponent.TileFirmware,
                new List<VersionData> { Version("Tile 1", "1.0"), Version("Tile 2", "1.1") });
            Assert.Equal(1, changes);

            // The same versions in another order are no change.
            cache.ProcessReceivedVersions(VersionedComponent.TileFirmware,
                new List<VersionData> { Version("Tile 2", "1.1"), Version("Tile 1", "1.0") });
            Assert.Equal(1, changes);

            cache.ProcessReceivedVersions(VersionedComponent.TileFirmware,
                new List<VersionData> { Version("Tile 1", "1.0"), Version("Tile 2", "2.0") });
            Assert.Equal(2, changes);

            // A component the console does not keep is refused.
            Assert.Throws<ArgumentException>(() => cache.ProcessReceivedVersions(VersionedComponent.RemoteIO,
                new List<VersionData> { Version("IO", "1.0") }));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void TheUpdatersTableIsFilledFromTheCacheAndRebuiltWhenItChanges()
        {
            var cache = new BroadcastVersionDataCache();
            var updater = new ConsoleComponentsUpdater(cache);
            cache.ProcessReceivedVersions(VersionedComponent.KvmCardFirmware,
                new List<VersionData> { Version("KVM", "1.0", updateRequired: true, card: 3) });

            var table = (VersionDataTable<VersionedComponent>)updater.VersionDataTable;
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(VersionedComponent.KvmCardFirmware, table.GetComponentAtRow(0));
            Assert.Equal("KVM", table.Rows[0]["Name"]);
            Assert.Equal(true, table.Rows[0]["Update"]);
            Assert.Equal(3, table.Rows[0]["Card"]);
            Assert.Same(table, updater.VersionDataTable);

            cache.ProcessReceivedVersions(VersionedComponent.SyncCardFirmware,
                new List<VersionData> { Version("Sync", "1.0") });

            var rebuilt = (VersionDataTable<VersionedComponent>)updater.VersionDataTable;
            Assert.Equal(2, rebuilt.Rows.Count);
            Assert.Equal(VersionedComponent.SyncCardFirmware, rebuilt.GetComponentAtRow(1));
        }

        [Fact]
        public void ListsAreEquivalentOnlyWithTheSameVersionsAsOftenAndANotYetReportedListOnlyWithAnother()
        {
            var list = new List<VersionData> { Version("A", "1.0") };
            Assert.True(VersionDataCache.CollectionsAreEquivalent(null, null));
            Assert.False(VersionDataCache.CollectionsAreEquivalent(null, list));
            Assert.False(VersionDataCache.CollectionsAreEquivalent(list, null));
            Assert.False(VersionDataCache.CollectionsAreEquivalent(
                new List<VersionData> { Version("A", "1.0"), Version("A", "1.0"), Version("B", "1.0") },
                new List<VersionData> { Version("A", "1.0"), Version("B", "1.0"), Version("B", "1.0") }));
        }

        [Fact]
        public void AnExternalPortsVersionListWithANullEntryIsKeptAndTold()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            // The live cache with one external I/O port's slot, as its constructor makes one per bulk
            // I/O port; the port is card 1, port 1, whose firmware list control tells the cache.
            var live = typeof(global::ViewModel.LiveVersionDataCache);
            var cache = (global::ViewModel.LiveVersionDataCache)FormatterServices.GetUninitializedObject(live);
            typeof(ConsoleVersionDataCache).GetField("m_lock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cache, new object());
            live.GetField("externalIOVersions", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cache, new List<List<VersionData>> { null });
            var firmware = new VersionListAssignerControlViewModel();
            firmware.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1, Index = 1, NamePrefix = "253vdc.ExternalIO." }, "Firmware");
            firmware.ReceivedVersions += (EventHandler<VersionListValueEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<VersionListValueEventArgs>), cache,
                live.GetMethod("OnExternalIOVersionsReceived", BindingFlags.NonPublic | BindingFlags.Instance));
            int changes = 0;
            cache.DataChanged += (sender, e) => changes++;

            firmware.EventAssignerControl.Display(new VersionListValueEventArgs(Version("IO", "1.0"), null));
            Assert.Equal(1, changes);

            // The list was kept: the same list again is no change.
            firmware.EventAssignerControl.Display(new VersionListValueEventArgs(Version("IO", "1.0"), null));
            Assert.Equal(1, changes);
        }
    }
}
