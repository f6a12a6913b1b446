using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.DawControl
{
    /// <summary>Records what the MIDI handler writes to the DAW port.</summary>
    internal class DawPort : IMidiPort
    {
        private readonly List<byte[]> sent = new List<byte[]>();
        public int Index => 3;
        public void TxMsg(byte[] data, int msDelayAfterSend = 0) { lock (sent) sent.Add(data); }
        public byte[][] Sent { get { lock (sent) return sent.ToArray(); } }
        public byte[] AllBytes => Sent.SelectMany(b => b).ToArray();
        public void Clear() { lock (sent) sent.Clear(); }

        /// <summary>Waits until a write matches; the DAW side's threads and timers send on their own.</summary>
        public byte[] WaitFor(Func<byte[], bool> match, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                var found = Sent.FirstOrDefault(match);
                if (found != null) return found;
                Thread.Sleep(20);
            }
            return null;
        }
    }

    /// <summary>The ports of one DAW, as the DAW control manager that owns the handlers hands them in.</summary>
    internal class DawPorts : IManagesDawPorts
    {
        public readonly Dictionary<int, CallbackDawActionHandler> Handlers = new Dictionary<int, CallbackDawActionHandler>();
        public int[] SameDaw = new int[0];
        public IReadOnlyList<int> GetAllPortsOnSameDawAsPort(int portNum) => SameDaw;
        public CallbackDawActionHandler GetCallbackDawActionHandler(int portNum) =>
            Handlers.TryGetValue(portNum, out var handler) ? handler : null;
        public CallbackDawActionHandler Add(int port) => Handlers[port] = new CallbackDawActionHandler(this, port);
    }

    /// <summary>A DAW interface on a MIDI port, with its action callbacks recorded.</summary>
    internal class DawOnPort : IDisposable
    {
        public readonly DawPort Port = new DawPort();
        public readonly MidiHandler Midi;
        public readonly IDawControlInterface Interface;
        private readonly List<string> actions = new List<string>();

        public DawOnPort(IDawControlInterface dawInterface)
        {
            Interface = dawInterface;
            Midi = new MidiHandler(Port);
            Interface.DawProtocolHandler.InstallCallbackDawActionHandler(new DawPorts { SameDaw = new[] { 1 } }.Add(1));
            Midi.InstallMidiInterface(Interface.DawProtocolHandler);
        }

        public void Record(DawControlMessage msg, int chan = 0) =>
            Interface.DawProtocolHandler.RegisterCallback(msg, chan,
                (PortChanValueCallback)((port, c, value) => { lock (actions) actions.Add($"{msg} {c} {value}"); }), null);

        public string[] Actions { get { lock (actions) return actions.ToArray(); } }

        public bool WaitForAction(string action, int timeoutMs = 10000) =>
            SpinWait.SpinUntil(() => Actions.Contains(action), timeoutMs);

        public void Dispose() => (Interface as IDisposable)?.Dispose();
    }

    public class HuiProtocolTests
    {
        private static DawOnPort Hui() => new DawOnPort(new HuiInterface(true, false));

        [Fact]
        public void SwitchesFadersAndMacrosGoOutAsHuiControllers()
        {
            using (var daw = Hui())
            {
                daw.Interface.DawProtocolHandler.SendMessageToDaw(2, DawControlMessage.Solo, SwitchDawControlValue.Press, out var tally);
                // Zone select 0x0F carries the channel, port 0x2F the solo switch (3) with the press bit.
                Assert.Equal(new byte[] { 0xB0, 0x0F, 0x02, 0xB0, 0x2F, 0x43 }, daw.Port.AllBytes);
                Assert.True(tally);

                daw.Port.Clear();
                daw.Interface.DawProtocolHandler.SendMessageToDaw(1, DawControlMessage.Fader, new DoubleDawControlValue(0.0));
                // 0 dB is HUI position 766 = 0x5F << 3 | 6, split over controllers 0x01 and 0x21.
                Assert.Equal(new byte[] { 0xB0, 0x01, 0x5F, 0xB0, 0x21, 0x60 }, daw.Port.AllBytes);

                daw.Port.Clear();
                daw.Interface.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.Next, SwitchDawControlValue.Press);
                // Group 2 is typed on the keypad between two points: point, point, 2, 2, point, point.
                Assert.Equal(6 * 6, daw.Port.AllBytes.Length);
            }
        }

        [Fact]
        public void IncomingControllersBecomeFaderAndButtonActions()
        {
            using (var daw = Hui())
            {
                daw.Record(DawControlMessage.Fader, 3);
                daw.Record(DawControlMessage.TcPlay);
                daw.Record(DawControlMessage.Solo, 5);

                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x03, 0x5F });
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x23, 0x60 });
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x0C, 0x0E });
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x2C, 0x44 });
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x0C, 0x05 });
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x2C, 0x03 });

                Assert.Equal(new[] { "Fader 3 0.0000", "TcPlay 0 LedOn", "Solo 5 LedOff" },
                    daw.Actions.Select(a => a.Replace(',', '.')).ToArray());
            }
        }

        [Fact]
        public void SysExNamesTimecodeAndAfterTouchMetersReachTheirActions()
        {
            using (var daw = Hui())
            {
                daw.Record(DawControlMessage.ChName, 2);
                daw.Record(DawControlMessage.CsLabel2);
                daw.Record(DawControlMessage.Timecode);
                daw.Record(DawControlMessage.MetersRight, 4);
                daw.Record(DawControlMessage.MeterOverloadRight, 4);

                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x05, 0x00, 0x10, 0x02, (byte)'K', (byte)'i', 0x07, (byte)'k', 0xF7 });
                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x05, 0x00, 0x12, 0x01, (byte)'P', (byte)'a', (byte)'n', 0xF7 });
                // The SMPTE LED sets ':' as separator; digits arrive last first, 0x13 is a 3 with a separator before it.
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x0C, 0x16 });
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x2C, 0x40 });
                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x05, 0x00, 0x11, 0x04, 0x00, 0x13, 0x00, 0x12, 0x00, 0x11, 0x00, 0xF7 });
                daw.Midi.RxSingleMessage(new byte[] { 0xA0, 0x04, 0x59 });

                Assert.Equal(new[] { "ChName 2 Ki_k", "CsLabel2 0 Pan", "Timecode 0 01:02:03:04", "MetersRight 4 0xA", "MeterOverloadRight 4 True" }, daw.Actions);
            }
        }

        [Fact]
        public void HeartbeatBringsTheDawOnlineWhenItAnswers()
        {
            using (var daw = new DawOnPort(new HuiInterface(true, true)))
            {
                daw.Record(DawControlMessage.DawOffline);
                daw.Interface.DawControlProtocolConnectionManager.StartConnectionHandshaking();

                Assert.True(daw.WaitForAction("DawOffline 0 LedOn"));
                // In this build's family the surface pings first: note 0 with velocity 0x7F.
                Assert.NotNull(daw.Port.WaitFor(b => b.SequenceEqual(new byte[] { 0x90, 0x00, 0x7F })));

                daw.Midi.RxSingleMessage(new byte[] { 0x90, 0x00, 0x00 });

                Assert.True(daw.WaitForAction("DawOffline 0 LedOff"));
            }
        }
    }

    public class McuProtocolTests
    {
        private static DawOnPort Mcu(DawType dawType = DawType.McuLogicPro) => new DawOnPort(new McuInterface(true, dawType, false));

        [Fact]
        public void ButtonsFadersAndKeyCombinationsGoOutAsNotesAndPitchWheel()
        {
            using (var daw = Mcu())
            {
                daw.Interface.DawProtocolHandler.SendMessageToDaw(1, DawControlMessage.Solo, SwitchDawControlValue.Press);
                daw.Interface.DawProtocolHandler.SendMessageToDaw(4, DawControlMessage.Fader, new DoubleDawControlValue(0.0));
                daw.Interface.DawProtocolHandler.SendMessageToDaw(2, DawControlMessage.ChVPot, new IntDawControlValue(-8));
                // Logic Pro clears solos with Option held over the solo button.
                daw.Interface.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.ClearSolos, SwitchDawControlValue.Press);

                Assert.Equal(new[]
                {
                    "90-09-7F",
                    // Logic Pro's law puts 0 dB at 777 = 0x61 << 3 | 1, sent as LSB 0x10 then MSB.
                    "E4-10-61",
                    "B0-12-42",
                    "90-47-7F-90-08-7F-90-08-00-90-47-00"
                }, daw.Port.Sent.Select(b => BitConverter.ToString(b)).ToArray());
            }
        }

        [Fact]
        public void IncomingNotesPitchWheelAndPressureBecomeLedFaderAndMeterActions()
        {
            using (var daw = Mcu())
            {
                daw.Record(DawControlMessage.Cut, 2);
                daw.Record(DawControlMessage.Select, 0);
                daw.Record(DawControlMessage.MasterFader);
                daw.Record(DawControlMessage.MetersLeft, 3);
                daw.Record(DawControlMessage.ChVPotLed, 6);

                daw.Midi.RxSingleMessage(new byte[] { 0x90, 0x12, 0x7F });
                daw.Midi.RxSingleMessage(new byte[] { 0x90, 0x18, 0x01 });
                daw.Midi.RxSingleMessage(new byte[] { 0xE8, 0x10, 0x61 });
                daw.Midi.RxSingleMessage(new byte[] { 0xB0, 0x36, 0x45 });
                daw.Midi.RxSingleMessage(new byte[] { 0xD0, 0x35 });

                // The meter decays later on its own timer; the first five actions are the messages'.
                Assert.Equal(new[] { "Cut 2 LedOn", "Select 0 LedFlash", "MasterFader 0 0.0000", "ChVPotLed 6 LedOn", "MetersLeft 3 0x5" },
                    daw.Actions.Take(5).Select(a => a.Replace(',', '.')).ToArray());
            }
        }

        [Fact]
        public void SysExLcdTextModeDisplayAndTimecodeReachTheirActions()
        {
            using (var daw = Mcu())
            {
                daw.Record(DawControlMessage.ChName, 1);
                daw.Record(DawControlMessage.ChScrib, 0);
                daw.Record(DawControlMessage.CsAuxDisp);
                daw.Record(DawControlMessage.Timecode);

                var lcd = new List<byte> { 0xF0, 0x00, 0x00, 0x66, 0x14, 0x12, 7 };
                lcd.AddRange("Vocals Gtr".Select(c => (byte)c));
                lcd.Add(0xF7);
                daw.Midi.RxSingleMessage(lcd.ToArray());
                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x14, 0x12, 56, (byte)'D', (byte)'r', 0xF7 });
                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x14, 0x11, 0x32, 0x41, 0xF7 });
                // An extender's device id is not this master port's: dropped.
                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x15, 0x11, 0x33, 0x33, 0xF7 });
                // After a lead byte, digits from the left; 0x73 is a 3 with a separator after it.
                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x14, 0x10, 0x00, 0x31, 0x32, 0x73, 0x34, 0xF7 });

                Assert.Equal(new[]
                {
                    "ChName 1 Vocals ", "ChScrib 0 Dr     ", "CsAuxDisp 0 A.2 ", "Timecode 0            123:4"
                }, daw.Actions);
            }
        }

        [Fact]
        public void HandshakeAnswersTheDawsReplyWithTheSerialNumber()
        {
            using (var daw = new DawOnPort(new McuInterface(false, DawType.McuCubase)))
            {
                daw.Interface.DawControlProtocolConnectionManager.StartConnectionHandshaking();

                // The extender asks under device id 0x15 with its serial number (port 3) and challenge.
                var query = new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x15, 0x01, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x33, 0x01, 0x02, 0x03, 0x04, 0xF7 };
                byte[] confirmation = null;
                // The reply counts only within 300 ms of the last query; a late one waits for the next query.
                for (int attempt = 0; attempt < 5 && confirmation == null; attempt++)
                {
                    daw.Port.Clear();
                    Assert.NotNull(daw.Port.WaitFor(b => b.SequenceEqual(query)));
                    daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x15, 0x02, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x33, 0x05, 0x06, 0x07, 0x08, 0xF7 });
                    confirmation = daw.Port.WaitFor(b => b.Length > 5 && b[5] == 0x03, 1500);
                }

                Assert.Equal(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x15, 0x03, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x33, 0xF7 }, confirmation);
            }
        }

        /// <summary>Answers the surface's query with the DAW's reply until the surface confirms.</summary>
        private static byte[] Handshake(DawOnPort daw)
        {
            byte[] confirmation = null;
            for (int attempt = 0; attempt < 5 && confirmation == null; attempt++)
            {
                daw.Port.Clear();
                if (daw.Port.WaitFor(b => b.Length > 5 && b[5] == 0x01, 3000) == null) return null;
                daw.Midi.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0x15, 0x02, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x33, 0x05, 0x06, 0x07, 0x08, 0xF7 });
                confirmation = daw.Port.WaitFor(b => b.Length > 5 && b[5] == 0x03, 1500);
            }
            return confirmation;
        }

        [Fact]
        public void NoQueryFollowsTheConfirmation()
        {
            using (var daw = new DawOnPort(new McuInterface(false, DawType.McuCubase)))
            {
                daw.Interface.DawControlProtocolConnectionManager.StartConnectionHandshaking();
                Assert.NotNull(Handshake(daw));

                Thread.Sleep(500);
                var sent = daw.Port.Sent;
                int confirmed = Array.FindIndex(sent, b => b.Length > 5 && b[5] == 0x03);
                Assert.DoesNotContain(sent.Skip(confirmed + 1), b => b.Length > 5 && b[5] == 0x01);
            }
        }

        [Fact]
        public void EachDawsCodesOverrideTheSharedOnes()
        {
            // Luna moves AssignEQ's note (44) to ShowCues, so AssignEQ sends nothing there.
            foreach (var (dawType, assignEq, showCues) in new[] { (DawType.McuLuna, "", "90-2C-7F"), (DawType.McuLogicPro, "90-2C-7F", "") })
            {
                using (var daw = Mcu(dawType))
                {
                    daw.Interface.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.AssignEQ, SwitchDawControlValue.Press);
                    Assert.Equal(assignEq, string.Join(" ", daw.Port.Sent.Select(b => BitConverter.ToString(b))));
                    daw.Port.Clear();
                    daw.Interface.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.ShowCues, SwitchDawControlValue.Press);
                    Assert.Equal(showCues, string.Join(" ", daw.Port.Sent.Select(b => BitConverter.ToString(b))));
                }
            }
        }
    }

    public class DawActionHandlerTests
    {
        [Fact]
        public void FirstPortOfADawUpdatesAllItsPortsAndOtherPortsAreRejected()
        {
            var ports = new DawPorts { SameDaw = new[] { 4, 5 } };
            var first = ports.Add(4);
            var second = ports.Add(5);
            var calls = new List<string>();
            foreach (var port in new[] { first, second })
            {
                port.RegisterCallback(DawControlMessage.AmRead, 0, (p, c, v) => calls.Add($"all {p} {v}"), IncomingMessagePortBehaviour.FirstPortUpdatesAll);
                port.RegisterCallback(DawControlMessage.AmRead, 0, (p, c, v) => calls.Add($"own {p} {v}"), null);
            }

            first.ExecuteAction(DawControlMessage.AmRead, 0, LedDawControlValue.LedOn, IncomingMessagePortBehaviour.StraightThrough);
            second.ExecuteAction(DawControlMessage.AmRead, 0, LedDawControlValue.LedOff, IncomingMessagePortBehaviour.StraightThrough);
            // A callback without its own behaviour takes the message's default.
            second.ExecuteAction(DawControlMessage.AmRead, 0, LedDawControlValue.LedFlash, IncomingMessagePortBehaviour.FirstPortUpdatesAll);

            Assert.Equal(new[] { "own 4 LedOn", "all 4 LedOn", "all 5 LedOn", "own 5 LedOff" }, calls);
        }

        [Fact]
        public void PortNumbersOutsideTheDawPortRangeAreRefused()
        {
            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() =>
                new CallbackDawActionHandler(new DawPorts(), AssignerRegularity.PerDawControlMidiPort.Max() + 1));
            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => new CallbackDawActionHandler(new DawPorts(), -1));
        }
    }

    public class DawFaderGainLawTests
    {
        [Theory]
        [InlineData(DawType.Hui, 0.0, 766)]
        [InlineData(DawType.McuCubase, -15.0, 480)]
        [InlineData(DawType.McuMixbus, -10.0, 538)]
        public void DecibelsMapToEachDawsFaderPositionAndBack(DawType dawType, double db, int position)
        {
            var law = new DawFaderGainLaw(dawType);
            Assert.Equal(position, law.DbToDawFaderPos(db));
            Assert.Equal(db, law.DawFaderPosToDb(position), 6);
        }

        [Fact]
        public void ValuesBeyondTheTableClampToItsEnds()
        {
            var law = new DawFaderGainLaw(DawType.Hui);
            Assert.Equal(1022, law.DbToDawFaderPos(20.0, out var restricted));
            Assert.Equal(10.0, restricted);
            Assert.Equal(-10000.0, law.DawFaderPosToDb(-5));
        }
    }
}
