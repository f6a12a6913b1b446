using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.IODeviceClientControl
{
    /// <summary>
    /// The client side of the IO devices: the server's functions (the indices in use, the
    /// classification at each index) stand here as simple functions on the one process-wide
    /// assigner; each test watches its own regularity. A second handler for a classification fails
    /// an assertion, which writes to the console, so these run with the console tests.
    /// </summary>
    [Collection("Console")]
    public class ClientControlTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process, shared with the other parts' tests.</summary>
        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private sealed class ServerFunction : AssignerFunction
        {
            public ServerFunction(FunctionId id, ValueEventArgs initialValue) : base(id, DisplayAs.DisplayAsIODeviceClassifications, initialValue) { }

            protected override void Input(ValueEventArgs e) { }
        }

        /// <summary>The server's side for one regularity.</summary>
        private sealed class Server
        {
            private readonly AssignerRegularity regularity;
            private readonly ServerFunction indices;
            private readonly Dictionary<int, ServerFunction> classifications = new Dictionary<int, ServerFunction>();

            public Server(AssignerRegularity regularity, params int[] devices)
            {
                TheAssigner();
                this.regularity = regularity;
                indices = new ServerFunction(new FunctionId(regularity.ToString(), AssignerRegularity.PerRemoteIODevice, 0, 0), new IntListValueEventArgs(new List<int>()));
                foreach (var index in devices)
                    classifications[index] = new ServerFunction(new FunctionId("DeviceClassification", regularity, index, 0), ClassificationsValueEventArgs.None);
            }

            public void InUse(params int[] devices) => indices.SendToDisplays(new IntListValueEventArgs(devices.ToList()));

            public void Show(int index, params Classification[] classification) =>
                classifications[index].SendToDisplays(new ClassificationsValueEventArgs(classification));
        }

        private static readonly Classification Mixer = new Classification("ClientControlTests.Mixer");
        private static readonly Classification Stagebox = new Classification("ClientControlTests.Stagebox");

        private abstract class RecordingHandler : ClassificationsHandler
        {
            public readonly List<string> Calls = new List<string>();
            public bool Accepts = true;

            public override bool HandleClassificationAtIndex(Classification classification, int index)
            {
                Calls.Add("handle " + classification + " " + index);
                return Accepts;
            }

            public override void ClearDeviceAtIndex(int index)
            {
                Calls.Add("clear " + index);
            }
        }

        [DeviceClassification("ClientControlTests.Mixer")]
        private sealed class MixerHandler : RecordingHandler { }

        [DeviceClassification("ClientControlTests.Stagebox")]
        private sealed class StageboxHandler : RecordingHandler { }

        [DeviceClassification("ClientControlTests.Mixer")]
        private sealed class OtherMixerHandler : RecordingHandler { }

        /// <summary>The handlers are registered once per process.</summary>
        private static readonly Lazy<Tuple<MixerHandler, StageboxHandler>> s_handlers = new Lazy<Tuple<MixerHandler, StageboxHandler>>(() =>
        {
            var handlers = Tuple.Create(new MixerHandler(), new StageboxHandler());
            ClassificationHandlerContainer.Instance.RegisterClassificationsHandlers(handlers.Item1, handlers.Item2);
            return handlers;
        });

        private static MixerHandler Mixers => s_handlers.Value.Item1;
        private static StageboxHandler Stageboxes => s_handlers.Value.Item2;

        [Fact]
        public void ADeviceTheServerReportsIsHandedToTheHandlerOfItsClassification()
        {
            var server = new Server(AssignerRegularity.PerRack, 3);
            server.Show(3, Mixer);
            int before = Mixers.Calls.Count;
            new IndexedDeviceClassificationsMonitor(AssignerRegularity.PerRack, AssignerFunctionLocation.Here);

            server.InUse(3);

            Assert.Equal(new[] { "handle ClientControlTests.Mixer 3" }, Mixers.Calls.Skip(before));
        }

        [Fact]
        public void ADeviceIsClearedWhenItsClassificationChangesOrItsIndexGoesOutOfUse()
        {
            var server = new Server(AssignerRegularity.PerRackSlot, 2);
            new IndexedDeviceClassificationsMonitor(AssignerRegularity.PerRackSlot, AssignerFunctionLocation.Here);
            server.InUse(2);
            server.Show(2, Mixer);
            int mixers = Mixers.Calls.Count, stageboxes = Stageboxes.Calls.Count;

            server.Show(2, Stagebox);
            server.InUse();

            Assert.Equal(new[] { "clear 2" }, Mixers.Calls.Skip(mixers));
            Assert.Equal(new[] { "handle ClientControlTests.Stagebox 2", "clear 2" }, Stageboxes.Calls.Skip(stageboxes));
        }

        [Fact]
        public void AnUnchangedReportIsHandedOverOnceUntilTheCacheIsPurged()
        {
            var server = new Server(AssignerRegularity.PerMadiCard, 0);
            var monitor = new IndexedDeviceClassificationsMonitor(AssignerRegularity.PerMadiCard, AssignerFunctionLocation.Here);
            server.InUse(0);
            int before = Stageboxes.Calls.Count;

            server.Show(0, Stagebox);
            server.Show(0, Stagebox);
            monitor.PurgeCache();
            server.Show(0, Stagebox);

            Assert.Equal(new[] { "handle ClientControlTests.Stagebox 0", "handle ClientControlTests.Stagebox 0" }, Stageboxes.Calls.Skip(before));
        }

        [Fact]
        public void ADeviceTheHandlerRefusesOrNoHandlerServesIsNotKept()
        {
            var server = new Server(AssignerRegularity.PerBlacklightCard, 5);
            new IndexedDeviceClassificationsMonitor(AssignerRegularity.PerBlacklightCard, AssignerFunctionLocation.Here);
            server.InUse(5);
            int before = Mixers.Calls.Count;

            server.Show(5, new Classification("ClientControlTests.Unknown"));
            Mixers.Accepts = false;
            try
            {
                server.Show(5, Mixer);
            }
            finally
            {
                Mixers.Accepts = true;
            }
            server.Show(5, Mixer);
            server.InUse();

            Assert.Equal(new[] { "handle ClientControlTests.Mixer 5", "handle ClientControlTests.Mixer 5", "clear 5" }, Mixers.Calls.Skip(before));
        }

        [Fact]
        public void OnlyOneHandlerMayServeAClassification()
        {
            Assert.NotNull(s_handlers.Value);

            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() =>
                ClassificationHandlerContainer.Instance.RegisterClassificationsHandlers(new OtherMixerHandler()));
        }

        [Fact]
        public void AControlIsAssignedToItsNamesakeFunctionAndBackToNoFunction()
        {
            TheAssigner();
            var function = new ReadonlyStringAssignerFunction("ClientControlTests.Label", AssignerRegularity.PerConsole, 7, 1, "Input 1");
            var control = new EventAssignerControl("ClientControlTests.Label", AssignerRegularity.PerConsole, 7, 1);
            var shown = new List<string>();
            control.DisplayChanged += (s, e) => shown.Add((e as TextValueEventArgs)?.TxtValue);

            control.AssignToCorrespondingFunction();
            function.SendValue("Input 2");
            control.AssignToNoFunction();
            function.SendValue("Input 3");

            Assert.Equal(new[] { "Input 1", "Input 2" }, shown.Where(text => text != null && text.StartsWith("Input")));
        }
    }
}
