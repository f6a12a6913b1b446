using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// What rehearse mode does with the network's domains: a recorder's inputs are registered with affinity to its
    /// outputs, the domains under the rehearsal paths are watched, and the start hands the client over once.
    /// </summary>
    public class RehearsalDomainsTests
    {
        private static readonly Assembly RehearseMode = typeof(Recorder).Assembly;

        private sealed class RecorderIO : IProvidesRecorderIO
        {
            public RecorderIO(SubHost subHost, IEnumerable<Domain> inputs, IEnumerable<Domain> outputs)
            {
                AudioSubHost = subHost;
                Inputs = inputs.ToArray();
                Outputs = outputs.ToArray();
            }
            public SubHost AudioSubHost { get; }
            public IEnumerable<Domain> Inputs { get; }
            public IEnumerable<Domain> Outputs { get; }
            public Domain GetInput(ushort i) => Inputs.ElementAtOrDefault(i);
            public Domain GetOutput(ushort i) => Outputs.ElementAtOrDefault(i);
            public void Dispose() { }
        }

        private sealed class Paths : ISpecifiesRehearsalPaths
        {
            public SubHost SubHost;
            public IEnumerable<AssignerRegularity> Regularities => new[] { AssignerRegularity.PerRehearsalSlot };
            public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity) => SubHost;
            public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity) => new[] { 1 };
            public event EventHandler<global::RehearseMode.RegularityEventArgs> DisplayedRegularsChanged { add { } remove { } }
        }

        private sealed class Client : RehearseModeClient
        {
            public Client() { SampleRate = PRIRORA.NetworkTypes.SampleRate.Rate48000; }
            public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier => new Paths();
            public override AssignerRegularity GetRegularityFromAddress(Address address) => AssignerRegularity.NotSet;
            public override AssignerControlLocation AssignerControlLocation => default(AssignerControlLocation);
            public override AssignerFunctionLocation AssignerFunctionLocation => default(AssignerFunctionLocation);
        }

        [Fact]
        public void A_recorders_inputs_and_their_first_components_have_affinity_to_its_outputs()
        {
            var domains = new DomainsManager();
            var host = new Host(new HostID(0x6175), "Recorder");
            var audio = new SubHost(host, 1, "Audio");
            var slot = new Slot(audio, 1, "Channels");
            var inputs = new List<Io>();
            var outputs = new List<Io>();
            for (ushort i = 1; i <= 2; i++)
            {
                inputs.Add(new Io(slot, i, IoStyle.Source, "In " + i, Signals.Audio, 1));
                outputs.Add(new Io(slot, (ushort)(10 + i), IoStyle.Destination, "Out " + i, Signals.Audio, 1));
                new Component(inputs.Last(), 1, "In " + i, Signals.Audio, 1);
                new Component(outputs.Last(), 1, "Out " + i, Signals.Audio, 1);
            }
            domains.Register(host);
            var recorderIO = new RecorderIO(audio, inputs, outputs);

            RehearseMode.GetType("RehearseMode.DriveManagerDriveConverter")
                .GetMethod("CleanAspect").Invoke(null, new object[] { recorderIO, (IRegistersAffinities)domains.AffinityRegistry });

            Assert.Same(outputs[1], domains.AffinityRegistry.Lookup(inputs[1].Address));
            Assert.Equal(outputs[1].Address.CreateNested(1), domains.AffinityRegistry.Lookup(inputs[1].Address.CreateNested(1)).Address);
            Assert.Null(domains.AffinityRegistry.Lookup(outputs[0].Address));
        }

        [Fact]
        public void The_domains_monitor_reports_registrations_under_the_rehearsal_paths_only()
        {
            var host = new Host(new HostID(0x6176), "Rehearsal");
            var paths = new SubHost(host, 1, "Paths");
            var other = new SubHost(host, 2, "Other");
            NetManager.Instance.Domains.Register(host);
            var monitorType = RehearseMode.GetType("RehearseMode.SymbolActivityQueue");
            var monitor = Activator.CreateInstance(monitorType, BindingFlags.Public | BindingFlags.Instance, null,
                new object[] { new Paths { SubHost = paths } }, null);
            var reported = new List<Address>();
            var batched = new ManualResetEventSlim();
            EventHandler<EventArgs> onBatch = (sender, e) =>
            {
                lock (reported)
                    reported.AddRange((Address[])e.GetType().GetProperty("FindStore").GetValue(e));
                batched.Set();
            };
            var evt = monitorType.GetEvent("firstUserData");
            evt.AddEventHandler(monitor, Delegate.CreateDelegate(evt.EventHandlerType, onBatch.Target, onBatch.Method));

            var outside = new Slot(other, 1, "1");
            NetManager.Instance.Domains.Register(outside);
            var inside = new Slot(paths, 1, "1");
            NetManager.Instance.Domains.Register(inside);

            Assert.True(batched.Wait(TimeSpan.FromSeconds(10)));
            lock (reported)
                Assert.Equal(new[] { inside.Address }, reported.Distinct().ToArray());
        }

        [Fact]
        public void A_rehearsal_path_is_added_once()
        {
            var setType = RehearseMode.GetType("RehearseMode.PartitionSet");
            var pathType = RehearseMode.GetType("RehearseMode.PartitionResolverPaneSite");
            var set = Activator.CreateInstance(setType, true);
            var path = Activator.CreateInstance(pathType);
            pathType.GetProperty("Regular").SetValue(path, 3);
            setType.GetMethod("Add").Invoke(set, new[] { path });

            Assert.True((bool)setType.GetMethod("Contains").Invoke(set, new[] { path }));
            var e = Assert.Throws<TargetInvocationException>(() => setType.GetMethod("Add").Invoke(set, new[] { path }));
            Assert.IsType<InvalidOperationException>(e.InnerException);
        }

        /// <summary>The start's one Init of the process (at 48 kHz), for every test that needs it.</summary>
        internal static readonly Lazy<RehearseModeClient> Started = new Lazy<RehearseModeClient>(() =>
        {
            var client = new Client();
            PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            RehearsalEnvironment.Init(client);
            return client;
        });

        [Fact]
        public void The_start_hands_the_rehearse_mode_client_over_once()
        {
            var client = Started.Value;

            Assert.Same(client, RehearsalEnvironment.Client);
            Assert.Throws<InvalidOperationException>(() => RehearsalEnvironment.Init(new Client()));
        }
    }
}
