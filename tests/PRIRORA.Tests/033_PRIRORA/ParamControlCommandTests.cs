using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The IO level's PARAMControl command (IoCommandLevel, as the program makes it once) over the
    /// DSP dests' parameter control registry, and the I/O parameter controllers it lists. Each test
    /// registers dests of its own name and takes them out again.
    /// </summary>
    public class ParamControlCommandTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static void EnsureAssigner()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
        }

        /// <summary>A DSP dest known only by its route point text.</summary>
        private sealed class TestDest : IDspDest
        {
            private readonly string m_name;

            public TestDest(string name) { m_name = name; }

            public override string ToString() => m_name;

            public int Index => 0;
            public RoutingPoint RoutingPoint => throw new NotSupportedException();
            public string RouteName => m_name;
            public ILabelsFormat FormatLabeller => throw new NotSupportedException();
            public int NumLegs() => 1;
            public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged { add { } remove { } }
            public bool MakeInputRoute(int inputSlot, int leg = 0) => throw new NotSupportedException();
            public bool ClearInputRoute(int leg = 0) => throw new NotSupportedException();
        }

        private sealed class TestProvider : IProvidesParameterControl
        {
            public readonly Dictionary<int, IEnumerable<IMapsToParameter>> Slaves = new Dictionary<int, IEnumerable<IMapsToParameter>>();

            public void UpdateParameterFamily(int slaveIndex, Families family) { }

            public IEnumerable<IMapsToParameter> GetControllersAndMonitors(int slaveIndex) =>
                Slaves.TryGetValue(slaveIndex, out var mappers) ? mappers : null;

            public Dictionary<int, IEnumerable<IMapsToParameter>> AllControllersAndMonitors => Slaves;

            public override string ToString() => "test provider";
        }

        private sealed class Setter : Parameter<bool>.ISetsValue
        {
            public readonly List<bool> Requests = new List<bool>();

            public bool FormattedValue { get; set; }

            public bool RequestSet(bool value)
            {
                Requests.Add(value);
                return true;
            }

            public event EventHandler<ParameterValueUpdatedEventArgs<bool>> ValueUpdated { add { } remove { } }
        }

        private static int s_next;

        private static string Unique(string name) => "CIO" + name + Interlocked.Increment(ref s_next);

        /// <summary>
        /// Types lines at the IO level the program makes. The level is reached through a test level,
        /// since another test's stand-in may already hold the root's "IO" name.
        /// </summary>
        private static string Type(string line)
        {
            var ioLevel = Singleton<IoCommandLevel>.Instance.CmdLevel;
            var testLevel = Singleton<Interp>.Instance.FindOrAddLevel("CIOTST", "ConsoleIO tests");
            if (testLevel.RegisterProcess("IO") == null)
            {
                testLevel.AddCmd(ioLevel);
            }
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), "CIOTST.IO." + line);
        }

        /// <summary>Registers dests for the test and takes them out of the static registry after it.</summary>
        private sealed class Registrations : IDisposable
        {
            private readonly List<IDspDest> m_dests = new List<IDspDest>();

            public void Add(IDspDest dest, IProvidesParameterControl provider)
            {
                m_dests.Add(dest);
                DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Register(dest, provider);
            }

            public void Dispose()
            {
                var field = typeof(ParameterControlRegistry<IDspDest>).GetField("m_providers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var providers = (Dictionary<IDspDest, IProvidesParameterControl>)field.GetValue(DspAudioParameterControllersLookup.DspDestParameterControlRegistry);
                lock (DspAudioParameterControllersLookup.DspDestParameterControlRegistry)
                {
                    m_dests.ForEach(dest => providers.Remove(dest));
                }
            }
        }

        private static MuteParameterController Mute(string name)
        {
            EnsureAssigner();
            var controller = new MuteParameterController(new FunctionId(Unique(name), AssignerRegularity.PerConsole, 0, 0), AutoSection.NotSet);
            controller.MappingKey = new ParameterMappingKey(name);
            return controller;
        }

        [Fact]
        public void PARAMControl_lists_the_matching_dests_with_their_slaves_and_verbose_their_mappings()
        {
            var name = Unique("Input");
            using (var registrations = new Registrations())
            {
                var provider = new TestProvider();
                var mute = Mute("Mute");
                new BoolParameter("mute", new Setter()).Attach(mute, ControlLevel.Control);
                provider.Slaves[0] = new IMapsToParameter[] { mute };
                provider.Slaves[1] = new IMapsToParameter[] { Mute("Spare") };
                registrations.Add(new TestDest(name + " 3 L"), provider);
                registrations.Add(new TestDest(Unique("Other") + " 3 L"), new TestProvider());

                var brief = Type("PARAMControl " + name);
                Assert.Contains("Found 1 record(s):", brief);
                Assert.Contains(name + " 3 L: test provider", brief);
                Assert.Contains(" Slave 0:", brief);
                Assert.Contains(" Slave 1:", brief);
                Assert.DoesNotContain("\tMute", brief);

                var verbose = Type("PARAMControl " + name + " -v");
                Assert.Contains("\tMute [mute=", verbose);
                Assert.Contains("\tSpare [no parameter]", verbose);
            }
        }

        [Fact]
        public void PARAMControl_with_a_slave_index_lists_that_slave_or_says_it_has_none()
        {
            var name = Unique("Input");
            using (var registrations = new Registrations())
            {
                var provider = new TestProvider();
                provider.Slaves[0] = new IMapsToParameter[] { Mute("First") };
                provider.Slaves[1] = new IMapsToParameter[] { Mute("Second") };
                registrations.Add(new TestDest(name + " 1 L"), provider);

                var second = Type("PARAMControl " + name + " -s 1");
                Assert.Contains(" Slave 1:", second);
                Assert.Contains("\tSecond [no parameter]", second);
                Assert.DoesNotContain("First", second);

                Assert.Contains(" No slave 5 for " + name + " 1 L", Type("PARAMControl " + name + " -s 5"));
                Assert.Contains("Found no records.", Type("PARAMControl " + Unique("Missing")));
            }
        }

        [Fact]
        public void PARAMControl_narrows_by_regularity_and_matches_a_regular_whole_after_the_first_space()
        {
            var name = Unique("Input");
            using (var registrations = new Registrations())
            {
                registrations.Add(new TestDest(name + "PerConsole 1 L"), new TestProvider());
                registrations.Add(new TestDest(name + "PerConsole 12 L"), new TestProvider());
                registrations.Add(new TestDest(name + "PerConsole 1"), new TestProvider());
                registrations.Add(new TestDest(name + "PerBay 1 L"), new TestProvider());

                var output = Type("PARAMControl " + name + " PerConsole 1");
                Assert.Contains("Found 1 record(s):", output);
                Assert.Contains(name + "PerConsole 1 L:", output);

                Assert.Contains("Encountered an error querying parameter control", Type("PARAMControl " + name + " Nowhere 1"));
            }
        }

        [Fact]
        public void The_lookup_finds_no_provider_for_an_address_no_DSP_dest_holds()
        {
            var lookup = new DspAudioParameterControllersLookup();
            IMapsToParameter[] mappers;
            Assert.False(lookup.GetMonitorsAndControllers(new Address(new HostID(0x7E31)), out mappers));
            Assert.Null(mappers);
        }
    }
}
