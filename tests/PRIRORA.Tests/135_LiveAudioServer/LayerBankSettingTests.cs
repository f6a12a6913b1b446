using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The start's "LayerBank Settings" step: 013's layer bank setting manager makes each bay's
    /// "LayerBankSetting" function, kept by the snapshot manager; an older snapshot's console-wide
    /// layer bank mementos are removed by its upgrader.
    /// </summary>
    public class LayerBankSettingTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly Assembly s_audioServer = typeof(LayerBankSettingManager).Assembly;

        private static object SnapshotManager()
        {
            Type type = s_audioServer.GetType("AudioServer.MenuItemType", true);
            return typeof(Singleton<>).MakeGenericType(type).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        [Fact]
        public void InitMakesEachBaysLayerBankSettingWhichTheSnapshotsKeep()
        {
            _ = s_assigner.Value;
            // The bays' count is read from the ranges file in the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            object manager = SnapshotManager();
            var list = (List<ISnapshottable>)manager.GetType().GetField("m_snapshottableList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            int before = list.Count;
            Singleton<LayerBankSettingManager>.Instance.Init();
            try
            {
                var all = new Snapshot();
                manager.GetType().GetMethod("BatchBuildDockingPane", BindingFlags.Public | BindingFlags.Instance).Invoke(manager, new object[] { all, null });

                var stored = all.Mementos.OfType<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>().Where(m => m.Name == "LayerBankSetting").ToList();
                Assert.Equal(Enumerable.Range(AssignerRegularity.PerBay.Min(), AssignerRegularity.PerBay.Max() - AssignerRegularity.PerBay.Min() + 1),
                    stored.Select(m => m.Regular).OrderBy(r => r));
                Assert.All(stored, m => Assert.Equal(AssignerRegularity.PerBay, m.Regularity));
                Assert.All(stored, m => Assert.Equal(new LayerBankEventArgs(), m.Value));
            }
            finally
            {
                list.RemoveRange(before, list.Count - before);
            }
        }

        [Fact]
        public void AnOlderSnapshotsConsoleWideLayerBankMementosAreRemovedByTheUpgrade()
        {
            var upgrader = (ISnapshotStorageGenericStorageUpgrader)Activator.CreateInstance(
                typeof(SnapshotStorageGenericStorageUpgrader<>).MakeGenericType(s_audioServer.GetType("AudioServer.TemplateContext", true)));
            var old = new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento
            {
                Name = "LayerBankSetting", Regularity = AssignerRegularity.PerConsole, Value = new LayerBankEventArgs("A", 2)
            };
            var bay = new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento
            {
                Name = "LayerBankSetting", Regularity = AssignerRegularity.PerBay, Regular = 1, Value = new LayerBankEventArgs("B", 1)
            };
            var snapshot = new Snapshot();
            snapshot.Add(old);
            snapshot.Add(bay);

            upgrader.UpgradeStarts(snapshot);
            upgrader.UpgradeMemento(snapshot, 1, old);
            upgrader.UpgradeEnds(snapshot, 1, new List<UpgradeDowngradeMetadata>());

            Assert.Equal(new ISnapshotMemento[] { bay }, snapshot.Mementos.ToArray());
        }
    }
}
