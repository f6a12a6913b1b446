using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IpMidi;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// Files of 013: the passive route pool
    /// `MemoryFactory` and the MTC port setting `PackageEventArgs`.
    /// </summary>
    [Collection("Console")]
    public class AudioServerPassivePoolAndMtcPortTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Runs the body on a fresh assigner, so its functions do not clash with other tests' ones.</summary>
        private static void OnFreshAssigner(Action body)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            try
            {
                body();
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        /// <summary>The program's path configuration gives a path its blocks; these paths have none.</summary>
        private sealed class NoBlocksConfig : PathConfig
        {
            public override IReadOnlyList<Path.ProcessingBlockType> GetProcessingBlockTypesIncluded(AssignerRegularity regularity) => new Path.ProcessingBlockType[0];
        }

        private sealed class NoBlocksBuilder : PathProcessingBlockBuilder
        {
            public NoBlocksBuilder() : base(new NoBlocksConfig()) { }
        }

        private static Type ServerType(string name)
        {
            return Server.GetType("AudioServer." + name, true);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        [Fact]
        public void The_passive_pool_takes_routes_all_or_nothing_up_to_its_maximum()
        {
            OnFreshAssigner(() =>
            {
                Type routeType = ServerType("MenuItemEventArgs");
                Type listType = typeof(System.Collections.Generic.List<>).MakeGenericType(routeType);
                object pool = Activator.CreateInstance(ServerType("MemoryFactory"), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 2, "T14cPassive" }, null);
                var routes = new object[3];
                // The slave paths are made with the path builder the program registers once per process; the
                // registration is put back as it was.
                EarlyStaticConstruction.ConstructThem();
                var builderField = typeof(Path).GetField("_processingBlockBuilder", BindingFlags.NonPublic | BindingFlags.Static);
                var registered = builderField.GetValue(null);
                builderField.SetValue(null, new NoBlocksBuilder());
                try
                {
                    for (int i = 0; i < routes.Length; i++)
                        routes[i] = Activator.CreateInstance(routeType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { AssignerRegularity.PerIpMidiPort, i + 1 }, null);
                }
                finally
                {
                    builderField.SetValue(null, registered);
                }

                var two = (IList)Activator.CreateInstance(listType);
                two.Add(routes[0]);
                two.Add(routes[1]);
                var one = (IList)Activator.CreateInstance(listType);
                one.Add(routes[2]);

                Assert.True((bool)Call(pool, "DisposeStream", two));
                Assert.Equal(0, (int)Call(pool, "QuoteActivity"));
                Assert.False((bool)Call(pool, "DisposeStream", one));

                Call(pool, "BatchBuildEmulator", two);
                Assert.Equal(2, (int)Call(pool, "QuoteActivity"));
                Assert.True((bool)Call(pool, "DisposeStream", one));
                Assert.Equal(1, (int)Call(pool, "QuoteActivity"));
            });
        }

        [Fact]
        public void The_MTC_port_setting_claims_the_ipMIDI_port_for_timecode_and_off_releases_it()
        {
            OnFreshAssigner(() =>
            {
                // The server registers the showfile storage items with its project client at start.
                if (GenericStorageProjectItemDictionary.TheItemDictionary == null)
                {
                    var client = new PRIRORA.ProjectLib.Client(ComponentType.AudioServer, "Test", 1, 1);
                    client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.Misc.ToString() });
                    new GenericStorageProjectItemDictionary(client);
                }
                var level = new CmdLevel("T14CMTC", "Settings under test.");
                Singleton<Interp>.Instance.AddCmd(level);
                var setting = (RealGenericFunction)Activator.CreateInstance(ServerType("PackageEventArgs"), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "T14cMtc", level }, null);
                Assert.Equal(-1, setting.CurrentRealValue.RealValue);

                InterpTests.RunLines(interp => interp.CmdInterpLoop(), "T14CMTC.SETT14cMtc 1");
                Assert.Equal(1, setting.CurrentRealValue.RealValue);
                Assert.Equal(MidiPortMode.Timecode, IpMidiManager.Instance.GetIpMidiPort(1).PortMode);

                // Off is the lowest value, -1 (which the command line would read as an option).
                setting.SetValue(new RealValueEventArgs(-1));
                Assert.Equal(MidiPortMode.None, IpMidiManager.Instance.GetIpMidiPort(1).PortMode);
            });
        }
    }
}
