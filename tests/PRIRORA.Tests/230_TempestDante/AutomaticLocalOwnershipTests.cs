using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Domain = PRIRORA.SolraLor.Domains.Domain;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.WelveZo.Ownership;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    /// <summary>
    /// ConsoleIO's parameter control manager (as 034's route parameter control makes it) attaching the
    /// controllers of a DSP dest to a Dante device's channel, and 230's automatic local ownership, the
    /// bootstrap part the server composes, moving the device's local ownership state.
    /// </summary>
    [Collection("Routing engine")]
    public class AutomaticLocalOwnershipTests
    {
        private static readonly Owner OtherHost = new Owner(new OwnerId(0x2301UL), new OwnerName("OtherDesk"), 0);

        internal sealed class Lookup : ILooksUpOwnershipContext
        {
            public readonly Dictionary<Address, IOwnershipContext> Contexts = new Dictionary<Address, IOwnershipContext>();

            public IOwnershipContext GetOwnershipContext(Address address) => Contexts.TryGetValue(address, out var context) ? context : null;
        }

        internal sealed class Inhibitor : IInhibitsAutomaticLocalOwnership
        {
            public bool InhibitsAutomaticOwnership(Address address, OwnershipState desiredState) => desiredState == OwnershipState.LocalHost;
        }

        internal sealed class TestDest : IDspDest
        {
            public int Index => 1;
            public RoutingPoint RoutingPoint => RoutingPoint.Destination;
            public string RouteName => "ALO Input";
            public ILabelsFormat FormatLabeller => null;
            public int NumLegs() => 1;
            public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged { add { } remove { } }
            public bool MakeInputRoute(int inputSlot, int leg = 0) => true;
            public bool ClearInputRoute(int leg = 0) => true;
        }

        internal sealed class Controller : IMapsToParameter
        {
            public Controller(string key)
            {
                MappingKey = new ParameterMappingKey(key);
            }

            public Parameter Parameter { get; private set; }
            public ParameterMappingKey MappingKey { get; }
            public ControlLevel ControlLevel { get; private set; }

            public void MapToParameter(Parameter parameter, ControlLevel controlLevel)
            {
                Parameter = parameter;
                ControlLevel = controlLevel;
            }

            public void UnmapFromParameter(Parameter parameter) => Parameter = null;
        }

        internal sealed class Provider : IProvidesParameterControl
        {
            public readonly Controller Gain = new Controller("Gain");

            public void UpdateParameterFamily(int slaveIndex, Families family) { }
            public IEnumerable<IMapsToParameter> GetControllersAndMonitors(int slaveIndex) => new IMapsToParameter[] { Gain };
            public Dictionary<int, IEnumerable<IMapsToParameter>> AllControllersAndMonitors => null;
        }

        internal sealed class Setter : Parameter<bool>.ISetsValue
        {
            public bool FormattedValue { get; set; }
            public bool RequestSet(bool value) => true;
            public event EventHandler<ParameterValueUpdatedEventArgs<bool>> ValueUpdated { add { } remove { } }
        }

        /// <summary>
        /// A Dante channel (with its ownership state) and two DSP dests with parameter control on a sub host of
        /// the routing fixture's desk, taken out again, with the attachment reporter put back.
        /// </summary>
        internal sealed class Rig : IDisposable
        {
            private readonly IReportsLocalControllerAttachment reporterBefore = ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment;
            private readonly SubHost subHost;
            private readonly TestDest[] dests = { new TestDest(), new TestDest() };

            public readonly Lookup Lookup = new Lookup();
            public readonly Component Channel;
            public readonly Component[] Controllers;
            public readonly Provider Provider = new Provider();
            public readonly BoolParameter Gain = new BoolParameter("Gain", new Setter());
            public readonly LocalOwnershipStateDeviceParameter State;

            public Rig(ushort subHostIndex)
            {
                subHost = new SubHost(RoutingFixture.Desk, subHostIndex, "ALO " + subHostIndex);
                var slot = new Slot(subHost, 1, "1");
                Channel = new Component(new Io(slot, 1, IoStyle.Source, "Dante", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
                var destIo = new Io(slot, 2, IoStyle.Destination, "Ch", Signals.Audio, 2);
                Controllers = new[] { new Component(destIo, 1, "1", Signals.Audio, 1), new Component(destIo, 2, "2", Signals.Audio, 1) };
                NetManager.Instance.Domains.Register(subHost);
                Channel.AssociateParameters(Gain);
                for (int i = 0; i < dests.Length; i++)
                {
                    Assert.True(DspIoRegistry.Instance.Dests.Register(dests[i], Controllers[i]));
                    DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Register(dests[i], Provider);
                }

                State = new LocalOwnershipStateDeviceParameter(ParameterHost.Context("ALO.Own" + subHostIndex));
                State.BuildNetParameter();
                new PRIRORA.IODevice.Parameter.DeviceParameter[] { State }.ConfigureStatePropagationPolicy();
                Lookup.Contexts[Channel.Address] = new OwnershipContext(new Domain[] { Channel }, State, Enumerable.Empty<PRIRORA.IODevice.Parameter.DeviceParameter>());
            }

            /// <summary>Composes the automatic local ownership as the server's bootstrap does.</summary>
            public void ComposeOwnership(params IInhibitsAutomaticLocalOwnership[] inhibitors)
            {
                var type = typeof(OwnershipContextLookup).Assembly.GetType("PRIRORA.TempestDante.IODevice.Ownership.AutomaticLocalOwnership");
                var container = new CompositionContainer(new TypeCatalog(type));
                var batch = new CompositionBatch();
                batch.AddExportedValue<ILooksUpOwnershipContext>(Lookup);
                foreach (var inhibitor in inhibitors)
                {
                    batch.AddExportedValue(inhibitor);
                }
                container.Compose(batch);
                Assert.Single(container.GetExportedValues<IServerBootstrapComponent>());
            }

            public AuthenticatedAddress Controllable =>
                new AuthenticatedAddress(Channel.Address, new Permission(Controllers[0].Address, Channel.Address, OwnerLevel.Owner, Priority.Default, ControlLevel.Control));

            public void Dispose()
            {
                var field = typeof(ParameterControlRegistry<IDspDest>).GetField("m_providers", BindingFlags.NonPublic | BindingFlags.Instance);
                var providers = (Dictionary<IDspDest, IProvidesParameterControl>)field.GetValue(DspAudioParameterControllersLookup.DspDestParameterControlRegistry);
                lock (DspAudioParameterControllersLookup.DspDestParameterControlRegistry)
                {
                    dests.ToList().ForEach(dest => providers.Remove(dest));
                }
                dests.ToList().ForEach(dest => DspIoRegistry.Instance.Dests.Deregister(dest));
                NetManager.Instance.Domains.Deregister(subHost.Address).ToArray();
                ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment = reporterBefore;
            }
        }

        [Fact]
        public void AttachingTheFirstLocalControllerTakesOwnershipOfTheDeviceAndDetachingTheLastReleasesIt()
        {
            using (var rig = new Rig(0x2301))
            {
                var manager = new ParameterControlManager();
                rig.ComposeOwnership();

                Assert.Equal(ParameterControlResult.Ok, manager.Attach(rig.Controllers[0].Address, rig.Controllable));
                Assert.Equal(OwnershipState.LocalHost, rig.State.FormattedValue);
                Assert.Same(rig.Gain, rig.Provider.Gain.Parameter);
                Assert.Equal(ControlLevel.Control, rig.Provider.Gain.ControlLevel);

                Assert.Equal(ParameterControlResult.Ok, manager.Detach(rig.Controllers[0].Address, rig.Controllable));
                Assert.Equal(OwnershipState.Unowned, rig.State.FormattedValue);
                Assert.Null(rig.Provider.Gain.Parameter);
            }
        }

        [Fact]
        public void OnlyTheLastOfSeveralControllersToDetachReleasesOwnership()
        {
            using (var rig = new Rig(0x2302))
            {
                var manager = new ParameterControlManager();
                rig.ComposeOwnership();
                var attachments = new List<Address>();
                manager.AttachingFirstLocalController += (sender, e) => attachments.Add(e.Id);

                manager.Attach(rig.Controllers[0].Address, rig.Controllable);
                manager.Attach(rig.Controllers[1].Address, rig.Controllable);
                manager.Attach(rig.Controllers[1].Address, rig.Controllable);
                Assert.Equal(new[] { rig.Channel.Address }, attachments);

                manager.Detach(rig.Controllers[0].Address, rig.Controllable);
                manager.Detach(rig.Controllers[0].Address, rig.Controllable);
                Assert.Equal(OwnershipState.LocalHost, rig.State.FormattedValue);
                manager.Detach(rig.Controllers[1].Address, rig.Controllable);
                Assert.Equal(OwnershipState.Unowned, rig.State.FormattedValue);
            }
        }

        [Fact]
        public void AnInhibitorOrAnotherHostsOwnershipKeepsTheStateAsItIs()
        {
            using (var rig = new Rig(0x2303))
            {
                var manager = new ParameterControlManager();
                rig.ComposeOwnership(new Inhibitor());

                manager.Attach(rig.Controllers[0].Address, rig.Controllable);
                Assert.Equal(OwnershipState.Unknown, rig.State.FormattedValue);
            }

            using (var rig = new Rig(0x2304))
            {
                var manager = new ParameterControlManager();
                rig.ComposeOwnership();
                rig.State.ProcessNativeValue(OtherHost);

                manager.Attach(rig.Controllers[0].Address, rig.Controllable);
                Assert.Equal(OwnershipState.OtherHost, rig.State.FormattedValue);
            }
        }

        [Fact]
        public void OwnershipComposedBeforeAnyReporterFollowsTheReporterRegisteredLater()
        {
            using (var rig = new Rig(0x2305))
            {
                ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment = null;
                rig.ComposeOwnership();

                var manager = new ParameterControlManager();
                manager.Attach(rig.Controllers[0].Address, rig.Controllable);
                Assert.Equal(OwnershipState.LocalHost, rig.State.FormattedValue);
            }
        }
    }
}
