using System;
using System.Collections;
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
    /// The start's "Brightness Settings" step: 013's brightness setting manager makes each local and
    /// remote surface's surface, lights and screen brightness functions, kept by the snapshot manager.
    /// The functions have fixed names, so any of those names the assigner holds are stood aside while
    /// the test runs and put back.
    /// </summary>
    public class BrightnessSettingTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly Assembly s_audioServer = typeof(BrightnessSettingManager).Assembly;

        private static object SnapshotManager()
        {
            Type type = s_audioServer.GetType("AudioServer.MenuItemType", true);
            return typeof(Singleton<>).MakeGenericType(type).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        [Fact]
        public void InitMakesEachSurfacesBrightnessFunctionsWhichTheSnapshotsKeep()
        {
            var assigner = s_assigner.Value;
            // The surfaces' counts are read from the ranges file in the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var names = new[] { "SurfaceBrightness", "LightsBrightness", "ScreenBrightness" };
            var ids = (from regularity in new[] { AssignerRegularity.PerLocalAutomatedSurface, AssignerRegularity.PerRemoteAutomatedSurface }
                       from regular in regularity.AllRegulars()
                       from name in names
                       select new FunctionId(name, regularity, regular, 0)).ToList();
            var functions = (IDictionary)typeof(Assigner).GetField("_localFunctions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(assigner);
            var before = new Dictionary<ulong, object>();
            lock (functions)
                foreach (var id in ids)
                {
                    before[id.HashU64] = functions[id.HashU64];
                    functions.Remove(id.HashU64);
                }
            object manager = SnapshotManager();
            var list = (List<ISnapshottable>)manager.GetType().GetField("m_snapshottableList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            int count = list.Count;
            try
            {
                Singleton<BrightnessSettingManager>.Instance.Init();

                Assert.Equal(15, ids.Count);
                lock (functions)
                    Assert.All(ids, id => Assert.True(functions.Contains(id.HashU64), id.ToString()));
                var all = new Snapshot();
                manager.GetType().GetMethod("BatchBuildDockingPane", BindingFlags.Public | BindingFlags.Instance).Invoke(manager, new object[] { all, null });
                var stored = all.Mementos.OfType<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>().Where(m => names.Contains(m.Name)).ToList();
                Assert.Equal(ids.Count, stored.Count);
                // The surface starts at 25, the lights and the screen at 50.
                Assert.All(stored, m => Assert.Equal(m.Name == "SurfaceBrightness" ? 25.0 : 50.0, ((RealValueEventArgs)m.Value).RealValue));
            }
            finally
            {
                list.RemoveRange(count, list.Count - count);
                lock (functions)
                    foreach (var id in ids)
                    {
                        functions.Remove(id.HashU64);
                        if (before[id.HashU64] != null)
                            functions[id.HashU64] = before[id.HashU64];
                    }
            }
        }
    }
}
