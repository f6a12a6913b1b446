using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The centre section's global rehearse mode: a release of its switch sets every group's
    /// rehearse mode to the opposite of the global state, whose LED is lit while all groups are.
    /// </summary>
    public class AudioServerRehearseModeTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly Assembly s_audioServer = typeof(MementoFamilyId).Assembly;

        private static object New(string typeName, params object[] args) =>
            Activator.CreateInstance(s_audioServer.GetType("AudioServer." + typeName, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        private static void Release(object globalSwitch) =>
            globalSwitch.GetType().GetMethod("Input", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(globalSwitch, new object[] { new SwitchValueEventArgs(SwitchEventType.Release, 0) });

        private static bool GlobalOn(object globalSwitch) => (bool)globalSwitch.GetType().GetProperty("CloneBuilder").GetValue(globalSwitch);

        [Fact]
        public void AReleaseTurnsEveryGroupToTheOppositeOfTheGlobalMode()
        {
            _ = s_assigner.Value;
            var global = New("PackageConverter", "TestGlobalRehearseMode", AssignerRegularity.PerConsole, 0, 0, new[] { "GRM ", "Global Rehearse Mode" }, 2);
            var groups = new Dictionary<int, IProvidesGroupRehearseMode>();
            for (var i = 1; i <= 2; ++i)
            {
                groups.Add(i, (IProvidesGroupRehearseMode)New("LineToken", i, $"TestGroup{i}RehearseMode", AssignerRegularity.PerConsole, 0, 0,
                    new[] { $"Reh{i}" }, BoolValueEventArgs.False, GenericFunctionStorageClass.NoStorage));
            }

            global.GetType().GetMethod("TestEmulator").Invoke(global, new object[] { groups });
            groups[2].GroupRehearseMode = true;
            Assert.False(GlobalOn(global));

            Release(global);
            Assert.True(groups[1].GroupRehearseMode);
            Assert.True(groups[2].GroupRehearseMode);
            Assert.True(GlobalOn(global));

            Release(global);
            Assert.False(groups[1].GroupRehearseMode);
            Assert.False(groups[2].GroupRehearseMode);
            Assert.False(GlobalOn(global));
        }
    }
}
