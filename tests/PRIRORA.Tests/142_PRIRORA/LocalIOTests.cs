using System;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.LocalIO;
using PRIRORA.RouterCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.BulkIO;
using PRIRORA.Tests.RouterCard;
using PRIRORA.UtilsLib;
using Xunit;
using RackConfiguration = PRIRORA.RouterCard.Configuration;

namespace PRIRORA.Tests.LocalIO
{
    /// <summary>
    /// The console's internal I/O as its driver joins it: the card-dependent I/O (sixteen mono I/O
    /// per card) and the card-independent RENSAVIA pairs on their sub hosts, named per card; the
    /// internal router card's cards built on them; the MADI connector's DSP I/O bound to the cards'
    /// components for routing; and the card's memory changes handed to it.
    /// </summary>
    public class LocalIOTests
    {
        private sealed class TestEnvironment : IEnvironment
        {
            public TestEnvironment()
            {
                Services.Register(DspIoRegistry.Instance);
            }

            public Container Services { get; } = new Container();
        }

        /// <summary>The internal router card's MADI connector, once per process (connectors register by index).</summary>
        private static readonly Lazy<MadiConnector> Connector = new Lazy<MadiConnector>(() =>
        {
            var rate = new TestSampleRateStatus();
            rate.Set(PRIRORA.NetworkTypes.SampleRate.Rate48000);
            var dspCard = new TestDspCard();
            return MadiConnector.CreateRange(new[] { 62 }, new[] { 0 }, new[] { 0 }, rate, dspCard, dspCard)[0];
        });

        private static uint hostIds = 0x142000;

        private static SubHost NewSubHost(string name) => new SubHost(new Host(new HostID(++hostIds), "Console"), 1, name);

        private static DeviceIOCollection Collection(string typeName, SubHost subHost) =>
            (DeviceIOCollection)Activator.CreateInstance(typeof(Constants).Assembly.GetType("PRIRORA.LocalIO." + typeName), subHost);

        private static void ApplyNames(DeviceIOCollection collection, bool includePrefix) =>
            collection.GetType().GetMethod("ApplyNames").Invoke(collection, new object[] { includePrefix });

        /// <summary>The driver's default: one card of 16 ADCs and DACs and 8 RENSAVIA inputs and outputs.</summary>
        private static RackConfiguration InternalCard() =>
            new RackConfiguration(new PRIRORA.IOCard.Configuration(Variant.V023)
            {
                NumAdcs = 16,
                NumRensaviaInputs = 8,
                NumDacs = 16,
                NumRensaviaOutputs = 8
            });

        /// <summary>Builds the card's analogue I/O on the card-dependent collection and its RENSAVIA I/O on the other, as the driver does.</summary>
        private static Card041 BuildInternalCard(TestRackHost host)
        {
            var card = host.Build(InternalCard());
            using (var analogue = new IoEnumerators(Collection("MonoCardIOCollection", NewSubHost("Upper"))))
                card.BuildAnalogueIO(analogue.Inputs, analogue.Outputs);
            using (var rensavia = new IoEnumerators(Collection("RensaviaCardIOCollection", NewSubHost("Lower"))))
                card.BuildRensaviaIO(rensavia.Inputs, rensavia.Outputs);
            return card;
        }

        [Fact]
        public void Internal_IO_is_built_per_card_slot_with_the_card_prefix_and_renamed_without_it()
        {
            var mono = Collection("MonoCardIOCollection", NewSubHost("Upper"));
            var pairs = Collection("RensaviaCardIOCollection", NewSubHost("Lower"));

            var monoNames = Constants.IOCardNamePrefixes.SelectMany(prefix => Enumerable.Range(1, 16).Select(n => prefix + n)).ToArray();
            Assert.Equal(monoNames, mono.Inputs.Select(io => io.NetIO.Name));
            Assert.Equal(monoNames, mono.Outputs.Select(io => io.NetIO.Name));
            Assert.All(mono.Inputs, io => Assert.Equal(new[] { "1" }, io.NetComponents.Select(c => c.Name)));
            Assert.Equal(Enumerable.Range(1, 32).Select(n => (ushort)n), mono.Inputs.Select(io => io.NetIO.Index));

            var labeller = new RensaviaComponentLabeller();
            Assert.Equal(new[] { "A 1/2", "A 3/4", "A 5/6", "A 7/8", "B 1/2", "B 3/4", "B 5/6", "B 7/8" }, pairs.Inputs.Select(io => io.NetIO.Name));
            Assert.Equal(new[] { labeller.GetShortLabel(5), labeller.GetShortLabel(6) }, pairs.Inputs.ElementAt(6).NetComponents.Select(c => c.Name));

            ApplyNames(mono, false);
            ApplyNames(pairs, false);
            var perCard = Enumerable.Range(1, 16).Select(n => n.ToString()).ToArray();
            Assert.Equal(perCard.Concat(perCard), mono.Outputs.Select(io => io.NetIO.Name));
            Assert.Equal(new[] { "1/2", "3/4", "5/6", "7/8", "1/2", "3/4", "5/6", "7/8" }, pairs.Inputs.Select(io => io.NetIO.Name));
        }

        [Fact]
        public void The_connectors_DSP_IO_is_paired_with_the_card_components_in_order_and_registered_for_routing()
        {
            using (var host = new TestRackHost())
            {
                var card = BuildInternalCard(host);
                var range = new ConnectorDspIORange(new TestEnvironment(), Connector.Value);
                var inputComponents = card.AllInputs().SelectMany(io => io.NetComponents).ToArray();
                var outputComponents = card.AllOutputs().SelectMany(io => io.NetComponents).ToArray();
                var sources = Connector.Value.AllRoutableInputs;
                var dests = Connector.Value.AllRoutableOutputs;

                range.BindToIOCards(card);
                try
                {
                    Assert.Same(card, range.BoundIOCardsHost);
                    var inputCount = Math.Min(sources.Length, inputComponents.Length);
                    Assert.Equal(inputCount, range.InputComponentDomainsByDspSource.Count);
                    for (var i = 0; i < inputCount; i++)
                    {
                        Assert.Same(inputComponents[i], range.InputComponentDomainsByDspSource[sources[i]]);
                        Assert.Same(inputComponents[i], DspIoRegistry.Instance.Sources.GetDomain(sources[i]));
                    }
                    var outputCount = Math.Min(dests.Length, outputComponents.Length);
                    Assert.Equal(outputCount, range.OutputComponentDomainsByDspDest.Count);
                    for (var i = 0; i < outputCount; i++)
                        Assert.Same(outputComponents[i], DspIoRegistry.Instance.Dests.GetDomain(dests[i]));
                    Assert.False(DspIoRegistry.Instance.Sources.IsRegistered(sources[inputCount]));

                    // Bound once: a second binding is refused.
                    Assert.Throws<InvalidOperationException>(() => range.BindToIOCards(card));
                }
                finally
                {
                    foreach (var source in range.InputComponentDomainsByDspSource.Keys)
                        DspIoRegistry.Instance.Sources.Deregister(source);
                    foreach (var dest in range.OutputComponentDomainsByDspDest.Keys)
                        DspIoRegistry.Instance.Dests.Deregister(dest);
                }
            }
        }

        [Fact]
        public void A_change_in_the_router_cards_memory_reaches_the_card_through_its_listener()
        {
            using (var host = new TestRackHost())
            {
                var card = host.Build(RackConfiguration.Build(19, 35));
                host.MemoryController.SetListener(new RouterCardMemoryListener(card));
                Assert.False(card.IsActive);

                TestRackHost.OnAConsole(() => host.MemoryController.UpdateMemory(0, 0, 830, host.MemoryController.Stamp(TestRackHost.Image())));

                Assert.True(card.IsActive);
                Assert.Equal(3, card.RackId);
                Assert.Equal(0x0102, card.FirmwareVersion);
            }
        }
    }
}
