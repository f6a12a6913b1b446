using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.ConsoleIO;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The "Solo GPI Link" step's mute link (SoloGpiMuteLinkFunction on 013's LocalGpioLinkGenericFuncion
    /// and its GPIO logic block): switched on, it routes its console GPI into its logic block and assigns
    /// the block to the solo bus's FaderMute, so the GPI drives the mute; switched off, it takes both away.
    /// The GPI pins stand on the routing fixture's local host, under the console's GPIO sub host; the
    /// solo bus's FaderMute is a plain switch function here.
    /// </summary>
    [Collection("Routing engine")]
    public class SoloGpiLinkTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class TestInputDriver : InputDriverBase
        {
            public TestInputDriver() : base(14) { }

            public override int Index => 1;

            public void Apply(bool set) => ApplyStates(new GpioCollection(new List<Gpio> { new Gpio(14, set ? Gpio.State.Set : Gpio.State.NotSet) }));
        }

        private sealed class FaderMute : BoolGenericFunction
        {
            public readonly List<bool> HardwareValues = new List<bool>();

            public FaderMute(int regular) : base(BoolValueEventArgs.False)
            {
                SetFunctions(new SwitchGenericAssignerFunction("FaderMute", AssignerRegularity.PerSoloBus, regular, 0, new[] { "Mute" }, this),
                             new NoGenericStorage(this), new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() => HardwareValues.Add(CurrentBoolValue.BoolValue);
        }

        /// <summary>
        /// The link is stored with the showfile's solo item, which the server registers with its project
        /// client at start: it is allowed while the link is made, and the client's list put back after.
        /// </summary>
        private static global::LiveAudioServer.SoloGpiMuteLinkFunction MuteLink(int regular, ushort gpiNumber)
        {
            if (GenericStorageProjectItemDictionary.TheItemDictionary == null)
            {
                var newClient = new PRIRORA.ProjectLib.Client(ComponentType.AudioServer, "Test", 1, 1);
                newClient.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.Misc.ToString() });
                new GenericStorageProjectItemDictionary(newClient);
            }
            var client = (PRIRORA.ProjectLib.Client)typeof(GenericStorageProjectItemDictionary)
                .GetField("_theProjectClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GenericStorageProjectItemDictionary.TheItemDictionary);
            var allowed = (IEnumerable<string>)typeof(PRIRORA.ProjectLib.Client)
                .GetField("projectItemNames", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            client.SetAllowedLoadOrderedProjectItemNames(allowed.Concat(new[] { GenericStorageProjectItemType.Solo.ToString() }).ToList());
            try
            {
                return new global::LiveAudioServer.SoloGpiMuteLinkFunction(regular, true, gpiNumber);
            }
            finally
            {
                client.SetAllowedLoadOrderedProjectItemNames(allowed);
            }
        }

        [Fact]
        public void AGpiDrivesTheSoloBusMuteWhileItsLinkIsOn()
        {
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            // The GPI signal streamer, as the GPI routing tests register it with the fixture's router.
            RuntimeHelpers.RunClassConstructor(typeof(PRIRORA.Tests.GpiIO.GpiRoutingTests).TypeHandle);
            LocalTriggerIORegistryTests.Registry();
            SubHost gpio = SubHostLookup.Instance.GetSubHost(SubHostID.Gpi);
            var slot = new Slot(gpio, 1, "1");
            var pins = new Io(slot, 1, IoStyle.Source, "GPI", Signals.Gpio, 1);
            new Component(pins, 14, "14", Signals.Gpio, 1);
            NetManager.Instance.Domains.Register(slot);
            var input = new TestInputDriver();
            Assert.True(GpiIoRegistry.Instance.Sources.Register(input, pins));

            var mute = new FaderMute(7);
            var link = MuteLink(7, 14);
            var linkButton = new EventAssignerControl("SoloGpiMuteLinkTests", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(linkButton, ((AssignableFunction)link.GenericAssignerFunction).Id);
            Address? block = null;
            try
            {
                linkButton.Send(SwitchValueEventArgs.On);
                block = NetManager.Instance.Domains.GetSubDomains(SubHostLookup.Instance.GetSubHost(SubHostID.GpioLogicBlock).Address)
                    .OfType<Slot>().Last().Address;

                input.Apply(true);
                input.Apply(false);
                Assert.Equal(new[] { true, false }, mute.HardwareValues.ToArray());

                // Switched off, the GPI no longer reaches the mute.
                linkButton.Send(SwitchValueEventArgs.Off);
                input.Apply(true);
                Assert.Equal(2, mute.HardwareValues.Count);
            }
            finally
            {
                linkButton.Send(SwitchValueEventArgs.Off);
                GpiIoRegistry.Instance.Sources.Deregister(input);
                NetManager.Instance.Domains.Deregister(slot.Address);
                if (block != null) NetManager.Instance.Domains.Deregister(block.Value);
            }
        }

        [Fact]
        public void TheStepsLinksTakeTheirSwitchOnlyInBroadcastSoloMode()
        {
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            RoutingFixture.Router.ToString();
            // The solo buses' count is read from the ranges file in the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            LocalTriggerIORegistryTests.Registry();
            Address blocks = SubHostLookup.Instance.GetSubHost(SubHostID.GpioLogicBlock).Address;
            var before = NetManager.Instance.Domains.GetSubDomains(blocks).Select(d => d.Address).ToList();
            global::LiveAudioServer.SoloGpiLinkFunctions links = null;
            var button = new EventAssignerControl("SoloGpiLinkFunctionsTests", AssignerRegularity.PerConsole, 0, 0);
            var leds = new List<LedStatus>();
            button.DisplayChanged += (sender, e) => { if (e is LedValueEventArgs led) leds.Add(led.LedStatus); };
            try
            {
                // As the step makes them when the console starts out of broadcast solo mode.
                links = new global::LiveAudioServer.SoloGpiLinkFunctions(false);
                Assigner.TheAssigner.AssignById(button, new FunctionId("SoloGpiMuteLink", AssignerRegularity.PerSoloBus, 2, 0));
                button.Send(SwitchValueEventArgs.On);
                Assert.DoesNotContain(LedStatus.On, leds);

                links.OnBroadcastSoloModeChanged(this, new BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs { InBroadcastSoloMode = true });
                button.Send(SwitchValueEventArgs.On);
                Assert.Equal(LedStatus.On, leds.Last());
            }
            finally
            {
                links?.OnBroadcastSoloModeChanged(this, new BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs { InBroadcastSoloMode = false });
                foreach (Address slot in NetManager.Instance.Domains.GetSubDomains(blocks).Select(d => d.Address).Except(before).ToList())
                    NetManager.Instance.Domains.Deregister(slot);
            }
        }
    }
}
