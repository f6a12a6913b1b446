using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner;
using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.DawControl.Assigner
{
    /// <summary>Records what the MIDI handler of one DAW port writes.</summary>
    internal sealed class RecordingMidiPort : IMidiPort
    {
        private readonly List<byte[]> sent = new List<byte[]>();
        public RecordingMidiPort(int index) { Index = index; }
        public int Index { get; }
        public void TxMsg(byte[] data, int msDelayAfterSend = 0) { lock (sent) sent.Add(data); }
        public string[] Sent { get { lock (sent) return sent.Select(b => BitConverter.ToString(b)).ToArray(); } }
        public void Clear() { lock (sent) sent.Clear(); }
    }

    /// <summary>
    /// The DAW control manager as the program derives it: a configured port gets a MIDI handler on a
    /// recording port; ports 1 to 3 belong to one DAW (1 is its master), every other port to a DAW of its own.
    /// </summary>
    internal sealed class TestDawControlManager : DawControlManager
    {
        public readonly Dictionary<int, MidiHandler> Midi = new Dictionary<int, MidiHandler>();
        public readonly Dictionary<int, RecordingMidiPort> Ports = new Dictionary<int, RecordingMidiPort>();
        public readonly List<string> Calls = new List<string>();

        protected override bool TryResetPort(int portNum, MidiPortMode mode)
        {
            lock (Calls) Calls.Add($"reset {portNum} {mode}");
            return true;
        }

        protected override bool TryConfigurePort(int portNum, MidiPortMode newMode, IMidiInterface midiInterface)
        {
            var port = new RecordingMidiPort(portNum);
            var midi = new MidiHandler(port);
            midi.InstallMidiInterface(midiInterface);
            lock (Calls)
            {
                Ports[portNum] = port;
                Midi[portNum] = midi;
                Calls.Add($"configure {portNum} {newMode}");
            }
            return true;
        }

        public override bool GetIsMasterPort(int portNum) => GetAllPortsOnSameDawAsPort(portNum)[0] == portNum;

        public override IReadOnlyList<int> GetAllPortsOnSameDawAsPort(int portNum) =>
            portNum <= 3 ? new[] { 1, 2, 3 } : new[] { portNum };

        /// <summary>Puts a DAW on the ports (without handshaking) and clears what their set-up sent.</summary>
        public void Connect(DawType dawType, params int[] ports)
        {
            foreach (int port in ports)
            {
                SetPortDawType(port, dawType, false);
                Ports[port].Clear();
            }
        }

        public void Disconnect(params int[] ports)
        {
            foreach (int port in ports) SetPortDawType(port, DawType.None);
        }

        /// <summary>A value from the DAW, as the port's protocol handler raises it.</summary>
        public void FromDaw(int port, DawControlMessage msg, int chan, DawControlValue value) =>
            GetDawControlInterface(port).DawProtocolHandler.InvokeActionHandler(msg, chan, value);
    }

    internal static class Rig
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<global::PRIRORA.AssignerLib.Assigner> s_assigner =
            new Lazy<global::PRIRORA.AssignerLib.Assigner>(() => { lock (typeof(global::PRIRORA.AssignerLib.Assigner)) return global::PRIRORA.AssignerLib.Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>One DAW control manager per process: every test uses this one, each on ports of its own.</summary>
        private static readonly Lazy<TestDawControlManager> s_manager = new Lazy<TestDawControlManager>(() => new TestDawControlManager());

        private static int s_next;

        public static TestDawControlManager Manager
        {
            get
            {
                _ = s_assigner.Value;
                return s_manager.Value;
            }
        }

        /// <summary>A function id on the given channel of a DAW port.</summary>
        public static FunctionId Channel(string name, int port, int chan) =>
            new FunctionId(name + ".058." + System.Threading.Interlocked.Increment(ref s_next), AssignerRegularity.PerDawChan,
                DawPortChanMapping.GetRegular(AssignerRegularity.PerDawChan, port, chan), 0);

        /// <summary>A function id for a whole DAW port.</summary>
        public static FunctionId Port(string name, int port) =>
            new FunctionId(name + ".058." + System.Threading.Interlocked.Increment(ref s_next), AssignerRegularity.PerDawControlMidiPort, port, 0);

        /// <summary>A control assigned to the function, with what it is shown.</summary>
        public static (EventAssignerControl control, List<ValueEventArgs> displays) Control(FunctionId functionId)
        {
            var control = new EventAssignerControl("Control.058." + System.Threading.Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            var displays = new List<ValueEventArgs>();
            control.DisplayChanged += (s, e) => { lock (displays) displays.Add(e); };
            s_assigner.Value.AssignById(control, functionId);
            return (control, displays);
        }

        public static string Led(ValueEventArgs e) => ((LedValueEventArgs)e).LedStatus.ToString();
    }

    public class DawControlManagerTests
    {
        [Fact]
        public void APortsDawTypeSetsUpItsProtocolOnTheMidiPortAndNoneResetsIt()
        {
            var manager = Rig.Manager;

            manager.SetPortDawType(5, DawType.Hui, false);
            var hui = manager.GetDawControlInterface(5);
            manager.SetPortDawType(5, DawType.Hui, true);
            manager.SetPortDawType(6, DawType.McuLogicPro, false);
            manager.Ports[5].Clear();
            manager.SendMessage(5, 2, DawControlMessage.Solo, SwitchDawControlValue.Press, out bool? tally);

            Assert.IsType<HuiInterface>(hui);
            // The same type again keeps the port's interface; only SetUseHandshakingForDawPort changes the flag.
            Assert.Same(hui, manager.GetDawControlInterface(5));
            Assert.False(hui.DawControlProtocolConnectionManager.ShouldProcessHandshakeMessages);
            Assert.IsType<McuInterface>(manager.GetDawControlInterface(6));
            Assert.Equal(DawType.McuLogicPro, manager.GetDawPortType(6));
            // Zone select 0x0F carries the channel, port 0x2F the solo switch with the press bit.
            Assert.Equal("B0-0F-02-B0-2F-43", string.Join("-", manager.Ports[5].Sent));
            Assert.True(tally);

            manager.SetUseHandshakingForDawPort(5, true);
            Assert.True(hui.DawControlProtocolConnectionManager.ShouldProcessHandshakeMessages);

            manager.Disconnect(5, 6);
            Assert.Null(manager.GetDawControlInterface(5));
            Assert.Equal(DawType.None, manager.GetDawPortType(5));
            lock (manager.Calls)
                Assert.Equal(new[] { "configure 5 Daw", "configure 6 Daw", "reset 5 Daw", "reset 6 Daw" },
                    manager.Calls.Where(c => c.EndsWith(" Daw") && (c.Contains(" 5 ") || c.Contains(" 6 "))).ToArray());
        }

        [Fact]
        public void MessagesGoToTheSourcePortTheDawsFirstPortOrAllItsPorts()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuCubase, 1, 2, 3);
            try
            {
                manager.SendMessage(2, 0, DawControlMessage.Solo, SwitchDawControlValue.Press, out _);
                var straight = new[] { 1, 2, 3 }.Select(p => manager.Ports[p].Sent.Length).ToArray();
                manager.SendMessage(2, 0, DawControlMessage.Solo, SwitchDawControlValue.Press, out _, OutgoingMessagePortBehaviour.SendOnFirstPort);
                var first = new[] { 1, 2, 3 }.Select(p => manager.Ports[p].Sent.Length).ToArray();
                manager.SendMessage(2, 0, DawControlMessage.Solo, SwitchDawControlValue.Press, out _, OutgoingMessagePortBehaviour.SendOnAllPorts);
                var all = new[] { 1, 2, 3 }.Select(p => manager.Ports[p].Sent.Length).ToArray();

                Assert.Equal(new[] { 0, 1, 0 }, straight);
                Assert.Equal(new[] { 1, 1, 0 }, first);
                Assert.Equal(new[] { 2, 2, 1 }, all);

                // A port without a DAW sends nothing and expects no tally.
                manager.SendMessage(7, 0, DawControlMessage.Solo, SwitchDawControlValue.Press, out bool? tally);
                Assert.False(tally);
            }
            finally
            {
                manager.Disconnect(1, 2, 3);
            }
        }

        [Fact]
        public void TheConsoleShowsAndBodgesThePortsDawTypes()
        {
            var manager = Rig.Manager;
            new DawControlManagerTermCommands(manager);

            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("DAWcontrol.BodgePort 9 Hui\nDAWcontrol.ShowPort 9\nDAWcontrol.ShowPort 99\nDAWcontrol.ShowAll\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                manager.Disconnect(9);
            }

            Assert.Contains($"Port 9 currently set to protocol {DawType.Hui.ToDescription()} [Master].", output.ToString());
            Assert.Contains($"Invalid MIDI port number 99, valid range is {AssignerRegularity.PerDawControlMidiPort.Min()}..{AssignerRegularity.PerDawControlMidiPort.Max()}.", output.ToString());
            Assert.Contains($"Port 9 currently using protocol {DawType.Hui.ToDescription()} Master", output.ToString());
        }

        [Fact]
        public void ChannelRegularsFillOnePortBeforeTheNext()
        {
            Assert.Equal(2, DawPortChanMapping.GetPortNum(AssignerRegularity.PerDawChan, 10));
            Assert.Equal(2, DawPortChanMapping.GetPortChannel(AssignerRegularity.PerDawChan, 10));
            Assert.Equal(10, DawPortChanMapping.GetRegular(AssignerRegularity.PerDawChan, 2, 2));
            Assert.Equal(3, DawPortChanMapping.GetPortNum(AssignerRegularity.PerDawControlMidiPort, 3));
            Assert.Equal(0, DawPortChanMapping.GetPortChannel(AssignerRegularity.PerDawControlMidiPort, 3));
            Assert.False(AssignerRegularity.PerChan.IsSupportedDawControlConsoleRegularity());
            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() =>
                DawPortChanMapping.GetPortNum(AssignerRegularity.PerDawChan, AssignerRegularity.PerDawChan.Max() + 1));
        }
    }

    public class DawAssignerFunctionTests
    {
        [Fact]
        public void AFaderSendsItsMovesAndTouchesAndFollowsTheDawsFader()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuLogicPro, 10);
            try
            {
                var fader = new FaderDawAssignerFunction(Rig.Channel("Fader", 10, 4), new[] { "Fader" }, DawControlMessage.Fader);
                var (control, displays) = Rig.Control(fader.Id);

                control.Send(new TouchValueEventArgs(TouchEventType.TouchOn, 0));
                control.Send(new RealValueEventArgs(0.0));
                control.Send(new TouchValueEventArgs(TouchEventType.TouchOff, 0));
                manager.Midi[10].RxSingleMessage(new byte[] { 0xE4, 0x10, 0x61 });

                // Logic Pro's law puts 0 dB at 777 on channel 4's pitch wheel; touch is note 0x68 + 4.
                Assert.Equal(new[] { "90-6C-7F", "E4-10-61", "90-6C-00" }, manager.Ports[10].Sent);
                Assert.Equal(0.0, ((RealValueEventArgs)displays.Last()).RealValue, 6);
            }
            finally
            {
                manager.Disconnect(10);
            }
        }

        [Fact]
        public void ASwitchSendsPressAndReleaseAndItsLedFollowsTheDaw()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuLogicPro, 11);
            try
            {
                var mute = new SwitchLedDawAssignerFunction(Rig.Channel("Mute", 11, 2), new[] { "Mute" }, DawControlMessage.Cut);
                var (control, displays) = Rig.Control(mute.Id);
                displays.Clear();

                // A release without a press goes nowhere.
                control.Send(SwitchValueEventArgs.Release);
                control.Send(SwitchValueEventArgs.Press);
                control.Send(SwitchValueEventArgs.Release);
                manager.Midi[11].RxSingleMessage(new byte[] { 0x90, 0x12, 0x7F });
                manager.FromDaw(11, DawControlMessage.Cut, 2, LedDawControlValue.LedFlash);
                manager.FromDaw(11, DawControlMessage.Cut, 2, LedDawControlValue.LedOff);

                Assert.Equal(new[] { "90-12-7F", "90-12-00" }, manager.Ports[11].Sent);
                Assert.Equal(new[] { "On", "On", "Off" }, displays.Select(Rig.Led).ToArray());
            }
            finally
            {
                manager.Disconnect(11);
            }
        }

        [Fact]
        public void ASwitchLitWhilstPressedDrivesItsOwnLedAndSendsToTheDawsPorts()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuCubase, 1, 2, 3);
            try
            {
                var play = new SwitchDawAssignerFunction(Rig.Port("Play", 2), new[] { "Play" }, DawControlMessage.TcPlay, sendOnAllPorts: true);
                var (control, displays) = Rig.Control(play.Id);
                displays.Clear();

                control.Send(SwitchValueEventArgs.Press);
                control.Send(SwitchValueEventArgs.Release);

                Assert.Equal(new[] { "On", "Off" }, displays.Select(Rig.Led).ToArray());
                Assert.All(new[] { 1, 2, 3 }, p => Assert.Equal(2, manager.Ports[p].Sent.Length));
            }
            finally
            {
                manager.Disconnect(1, 2, 3);
            }
        }

        [Fact]
        public void PressingASwitchOfAnIntercancelSetReleasesTheOneHeld()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuLogicPro, 12);
            try
            {
                var set = new MomentarySwitchLedDawAssignerFunctionIntercancelSet();
                var read = new IntercancellingSwitchLedDawAssignerFunction(Rig.Port("Read", 12), new[] { "Read" }, DawControlMessage.AmRead, set, false, true);
                var write = new IntercancellingSwitchLedDawAssignerFunction(Rig.Port("Write", 12), new[] { "Write" }, DawControlMessage.AmWrite, set, false, true);
                var (readControl, readDisplays) = Rig.Control(read.Id);
                var (writeControl, _) = Rig.Control(write.Id);

                readControl.Send(SwitchValueEventArgs.Press);
                Assert.True(read.IsPressed());
                manager.Ports[12].Clear();
                writeControl.Send(SwitchValueEventArgs.Press);

                Assert.False(read.IsPressed());
                Assert.True(write.IsPressed());
                Assert.Equal("Off", Rig.Led(readDisplays.Last()));
                // Read's release reaches the DAW before Write's press.
                Assert.Equal(2, manager.Ports[12].Sent.Length);
                Assert.EndsWith("-00", manager.Ports[12].Sent[0]);
                Assert.EndsWith("-7F", manager.Ports[12].Sent[1]);
            }
            finally
            {
                manager.Disconnect(12);
            }
        }

        [Fact]
        public void EncodersSendScaledStepsAndShowTheDawsRing()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuLogicPro, 13);
            try
            {
                var pan = new EncoderDawAssignerFunction(Rig.Channel("Pan", 13, 1), new[] { "Pan" }, DawControlMessage.ChVPot);
                var scroll = new SteppedEncoderDawAssignerFunction(Rig.Channel("Scroll", 13, 3), new[] { "Scroll" }, DawControlMessage.ChVPot);
                var (panControl, panDisplays) = Rig.Control(pan.Id);
                var (scrollControl, _) = Rig.Control(scroll.Id);

                // A tenth of a turn is 40 of the encoder's 400; a scroll step counts four.
                panControl.Send(new DeltaValueEventArgs(10, 100, 1));
                scrollControl.Send(new ScrollValueEventArgs(-2));
                scrollControl.Send(new ScrollValueEventArgs(0));
                // The DAW sets channel 1's ring through controller 0x31.
                manager.Midi[13].RxSingleMessage(new byte[] { 0xB0, 0x31, 0x15 });

                Assert.Equal(2, manager.Ports[13].Sent.Length);
                Assert.StartsWith("B0-11-", manager.Ports[13].Sent[0]);
                Assert.StartsWith("B0-13-", manager.Ports[13].Sent[1]);
                Assert.Equal(new DawLedRingValueEventArgs(0x15), panDisplays.Last());
            }
            finally
            {
                manager.Disconnect(13);
            }
        }

        [Fact]
        public void AnEnumFunctionPassesTheAutomationModeBothWays()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.Hui, 14);
            try
            {
                var mode = new EnumDawAssignerFunction<DawAutoMode>(Rig.Channel("AutoMode", 14, 0), new[] { "Auto" }, DawControlMessage.AutoMode, false, true);
                var (_, displays) = Rig.Control(mode.Id);

                mode.ResetToDefaultValue();
                var reset = displays.Last();
                manager.FromDaw(14, DawControlMessage.AutoMode, 0, new EnumDawControlValue<DawAutoMode>(DawAutoMode.Latch));

                Assert.Equal(default(DawAutoMode), ((EnumValueEventArgs<DawAutoMode>)reset).EnumValue);
                Assert.Equal(DawAutoMode.Latch, ((EnumValueEventArgs<DawAutoMode>)displays.Last()).EnumValue);
            }
            finally
            {
                manager.Disconnect(14);
            }
        }

        [Fact]
        public void LabelsOverwriteTheirBlockFromEachMessagesOffset()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuLogicPro, 15);
            try
            {
                var name = new LabelDawAssignerFunction(Rig.Channel("Name", 15, 1), new[] { "Name" }, DawControlMessage.ChName, 8, stripTrailingSpaces: true);
                var labels = new MultiLabelDawAssignerFunction(Rig.Port("Labels", 15), new[] { "Labels" },
                    new[] { DawControlMessage.CsLabel1, DawControlMessage.CsLabel2 }, 4);
                var (_, nameDisplays) = Rig.Control(name.Id);
                var (_, labelDisplays) = Rig.Control(labels.Id);

                // The LCD text of channel 1 arrives over MIDI; the label keeps its length and shows it trimmed.
                var lcd = new List<byte> { 0xF0, 0x00, 0x00, 0x66, 0x14, 0x12, 7 };
                lcd.AddRange("Vocals Gtr".Select(c => (byte)c));
                lcd.Add(0xF7);
                manager.Midi[15].RxSingleMessage(lcd.ToArray());
                manager.FromDaw(15, DawControlMessage.CsLabel2, 0, new StringDawControlValue("Pan"));
                manager.FromDaw(15, DawControlMessage.CsLabel1, 0, new StringDawControlValue("EqualsMore"));
                manager.FromDaw(15, DawControlMessage.CsLabel2, 0, new StringDawControlValue("S"));

                Assert.Equal("Vocals", ((TextValueEventArgs)nameDisplays.Last()).TxtValue);
                Assert.Equal(new[] { "    Pan ", "EqualsMo", "EquaSsMo" },
                    labelDisplays.Skip(labelDisplays.Count - 3).Select(d => ((TextValueEventArgs)d).TxtValue).ToArray());
            }
            finally
            {
                manager.Disconnect(15);
            }
        }

        private sealed class StereoMeter : MeterDawAssignerFunction
        {
            public readonly List<string> Received = new List<string>();
            public StereoMeter(FunctionId functionId) : base(functionId, new[] { "Meter" }) { }
            protected override MeterSourceFormattingInfo GetLegMeterSourceFormattingInfo(int legIndex) => default(MeterSourceFormattingInfo);
            protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess) =>
                Received.Add($"{dawControlMessage} {valueToProcess}");
        }

        [Fact]
        public void AMeterTakesBothLegsFromTheDawIntoTwoDawMeterSlots()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.Hui, 16);
            try
            {
                var meter = new StereoMeter(Rig.Channel("Meter", 16, 3));
                var control = new EventAssignerControl("Control.058.meter." + meter.Id.Name, AssignerRegularity.PerConsole, 0, 0);
                MeterPrepareEventArgs prepared = null;
                control.PrepareChanged += (s, e) => prepared = e as MeterPrepareEventArgs;
                global::PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(control, meter.Id);

                manager.FromDaw(16, DawControlMessage.MetersRight, 3, new IntDawControlValue(10));
                manager.FromDaw(16, DawControlMessage.MeterOverloadLeft, 3, BoolDawControlValue.True);
                manager.FromDaw(16, DawControlMessage.MetersLeft, 2, new IntDawControlValue(4));

                int regular = DawPortChanMapping.GetRegular(AssignerRegularity.PerDawChan, 16, 3);
                Assert.Equal(new[] { $"Daw {regular * 2}", $"Daw {regular * 2 + 1}" },
                    prepared.SourceInfoList.Select(s => $"{s.MeterEntry.DomainId} {s.MeterEntry.MeterNum}").ToArray());
                Assert.True(prepared.BallisticsAlreadyApplied);
                Assert.Equal(new[] { "MetersRight 0xA", "MeterOverloadLeft True" }, meter.Received);
            }
            finally
            {
                manager.Disconnect(16);
            }
        }

        [Fact]
        public void ASwitchPressIsNotifiedToTheSendersOfEveryPortOnTheSameDaw()
        {
            var manager = Rig.Manager;
            manager.Connect(DawType.McuCubase, 1, 2, 3);
            try
            {
                var notifier = new DawPortSwitchInputNotifierManager(new[] { SwitchEventType.Press });
                var shown = new List<string>();
                foreach (int port in new[] { 1, 3 })
                {
                    var sender = new SwitchValueSenderAssignerFunction(Rig.Port("Sender", port));
                    notifier.AddInputNotifierFunction(sender);
                    Rig.Control(sender.Id).control.DisplayChanged += (s, e) => shown.Add($"{port} {((SwitchValueEventArgs)e).SwitchValue}");
                }
                var select = new InputNotifierSwitchLedDawAssignerFunction(Rig.Port("Select", 2), new[] { "Select" }, DawControlMessage.Select, notifier);
                var (control, _) = Rig.Control(select.Id);

                control.Send(SwitchValueEventArgs.Press);
                control.Send(SwitchValueEventArgs.Release);

                // Port 2 has no sender of its own: it is skipped; the release is not a notifiable event.
                Assert.Equal(new[] { "1 Press", "3 Press" }, shown);
                Assert.Equal(2, manager.Ports[2].Sent.Length);
            }
            finally
            {
                manager.Disconnect(1, 2, 3);
            }
        }
    }
}
