using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The start's "SnapshotManager" step: the server's snapshot manager (013's MenuItemType, made as the
    /// step makes it, through its singleton) storing the registered snapshottables into 068's snapshots.
    /// </summary>
    public class AudioServerSnapshotManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private sealed class Switch : BoolGenericFunction
        {
            public Switch(string name) : base(BoolValueEventArgs.GetBoolValueEventArgs(false))
            {
                SetFunctions(new SwitchGenericAssignerFunction(name, AssignerRegularity.PerChan, 1, 0, new[] { "Sw" }, this),
                             new SnapshotStorageGenericStorage(this, AutoSection.Fader),
                             new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() { }
        }

        private static object Manager()
        {
            Type type = typeof(PRIRORA.AudioServer.SystemCapabilities.SystemModel).Assembly.GetType("AudioServer.MenuItemType", true);
            return typeof(Singleton<>).MakeGenericType(type).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        private static void Call(object manager, string method, params object[] args) =>
            manager.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance).Invoke(manager, args);

        [Fact]
        public void StoringAllTakesEveryRegisteredFunctionWhileAFormatStoreKeepsToTheFilter()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = s_assigner.Value;
            object manager = Manager();
            string name = "SnapshotManager.013." + Interlocked.Increment(ref s_next);
            var function = new Switch(name);
            var storage = (SnapshotStorageGenericStorage)function.GenericStorage;
            var list = (List<ISnapshottable>)manager.GetType().GetField("m_snapshottableList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            // Other tests' snapshottables stand aside: the filters index only their filterable regularities.
            var others = list.ToList();
            list.Clear();
            ((PRIRORA.AudioServer.Common.ISnapshotManager)manager).Add(storage);
            try
            {
                var refusing = new PerSceneFilter();
                refusing.ClearAllToFalse();

                var all = new Snapshot();
                Call(manager, "CloseOutline", all, refusing);
                var format = new Snapshot();
                Call(manager, "BatchBuildDockingPane", format, refusing);
                var allowed = new Snapshot();
                Call(manager, "BatchBuildDockingPane", allowed, null);

                Assert.Single(all.Mementos.OfType<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(), m => m.Name == name);
                Assert.DoesNotContain(format.Mementos.OfType<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(), m => m.Name == name);
                Assert.Single(allowed.Mementos.OfType<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(), m => m.Name == name);
            }
            finally
            {
                list.Remove(storage);
                list.AddRange(others);
            }
        }
    }
}
