using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.IpMidi;
using PRIRORA.IpMidi.Daw;
using PRIRORA.MidiIO;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using Xunit;
using MidiMessage = PRIRORA.NetworkTypes.MidiLib.MidiMessage;
using IMidiInterface = PRIRORA.MidiUtilsLib.IMidiInterface;

namespace PRIRORA.Tests.IpMidi
{
    /// <summary>
    /// ipMIDI ports as the program joins them: a port's UDP client hands what it receives to the
    /// port's MIDI input driver (the MIDI routing) and to the MIDI interface installed for the port's
    /// mode; the ipMIDI timecode port takes MIDI timecode from the manager's port; a HUI interface
    /// turns incoming MIDI into DAW actions. Each port's socket is on a free UDP port; packets
    /// are sent to it on the loopback.
    /// </summary>
    public class IpMidiTests
    {
        private sealed class NoteRecorder : IMidiInterface
        {
            public readonly List<int> Notes = new List<int>();
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public PRIRORA.MidiUtilsLib.MidiHandler MidiHandler { get; set; }
            public void ReceiveNoteOn(int channel, int note, int velocity) { lock (Notes) Notes.Add(note); Received.Set(); }
            public void ReceiveNoteOff(int channel, int note, int velocity) { }
            public void ReceiveAfterTouch(int channel, int note, int pressure) { }
            public void ReceiveController(int channel, int controller, int value) { }
            public void ReceiveChannelPressure(int channel, int value) { }
            public void ReceivePitchWheel(int channel, int controller, int value) { }
            public void ReceiveQuarterFrame(byte[] data) { }
            public void ReceiveRetransmit(byte[] data) { }
            public void ReceiveRealtimeSystemExclusive(byte[] data) { }
            public void ReceivePriroraSystemExclusive(byte[] data) { }
            public void ReceiveDawSystemExclusive(byte[] data) { }
        }

        private static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void PacketReceivedOnThePortReachesTheMidiRoutingAndTheInstalledInterface()
        {
            int udpPort = FreeUdpPort();
            var port = new IpMidiPort(1, udpPort, null);
            var routed = new List<MidiMessage>();
            var routedEvent = new ManualResetEventSlim();
            port.InputDriver.GeneratedActivity += (s, e) => { lock (routed) routed.Add((MidiMessage)e.Data); routedEvent.Set(); };
            var daw = new NoteRecorder();
            Assert.True(port.TryConfigurePort(MidiPortMode.Daw, daw));

            using (var sender = new UdpClient())
            {
                var noteOn = new byte[] { 0x92, 60, 100 };
                // The port's receive thread binds its socket in the background: send until it arrives.
                for (int i = 0; i < 100 && !(daw.Received.IsSet && routedEvent.IsSet); i++)
                {
                    sender.Send(noteOn, noteOn.Length, new IPEndPoint(IPAddress.Loopback, udpPort));
                    daw.Received.Wait(100);
                    routedEvent.Wait(100);
                }
            }

            Assert.True(daw.Received.IsSet);
            lock (daw.Notes) Assert.Equal(60, daw.Notes[0]);
            Assert.True(routedEvent.IsSet);
            lock (routed)
            {
                Assert.Equal(MidiMessage.Command.NoteOn, routed[0].CommandType);
                Assert.Equal(2, routed[0].Channel);
                Assert.Equal(60, routed[0].GetNote());
            }
        }

        [Fact]
        public void PortServesOneModeUntilItIsReset()
        {
            var port = new IpMidiPort(2, FreeUdpPort(), null);
            int changes = 0;
            port.PortModeChanged += (s, e) => changes++;
            var daw = new NoteRecorder();

            Assert.True(port.TryConfigurePort(MidiPortMode.Daw, daw));
            Assert.False(port.TryConfigurePort(MidiPortMode.Timecode, new NoteRecorder()));
            Assert.False(port.TryResetPort(MidiPortMode.Timecode));
            Assert.Equal(MidiPortMode.Daw, port.PortMode);
            Assert.Same(port.MidiHandler, daw.MidiHandler);

            Assert.True(port.TryResetPort(MidiPortMode.Daw));
            Assert.Null(daw.MidiHandler);
            Assert.False(port.MidiHandler.MidiInterfaceInstalled);
            Assert.True(port.TryConfigurePort(MidiPortMode.Timecode, new NoteRecorder()));
            Assert.Equal(3, changes);
        }

        [Fact]
        public void TimecodePortTakesMidiTimecodeFromItsIpMidiPort()
        {
            var timecodePort = IpMidiManager.Instance.IpMidiTimecodePort;
            var values = new List<TimecodeValueEventArgs>();
            timecodePort.NewTimecodeValueWithFrameRateArrived += (s, e) => values.Add(e);
            int portNumber = IpMidiManager.Instance.GetIpMidiPort(20).Index;
            Assert.Null(IpMidiManager.Instance.GetIpMidiPort(21));

            Assert.True(timecodePort.TrySetIpMidiPort(portNumber));
            // An MTC full frame, 30 fps non-drop, 01:02:03:04.
            IpMidiManager.Instance.GetIpMidiPort(portNumber).MidiHandler.RxSingleMessage(
                new byte[] { 0xF0, 0x7F, 0x7F, 0x01, 0x01, 0x61, 0x02, 0x03, 0x04, 0xF7 });

            Assert.Single(values);
            Assert.Equal(30, timecodePort.CurrentFrameRate.FrameRate);
            Assert.Equal(eFrameRate.FPS30, timecodePort.FrameRatesAvailableInCurrentSource());
            Assert.True(timecodePort.TryReleaseIpMidiPort());
            Assert.Equal(MidiPortMode.None, IpMidiManager.Instance.GetIpMidiPort(portNumber).PortMode);
        }

        [Fact]
        public void HuiFaderPositionBecomesAFaderAction()
        {
            var port = new IpMidiPort(3, FreeUdpPort(), null);
            var hui = new HuiInterface();
            try
            {
                var midiHandler = new PRIRORA.IpMidi.MidiHandler(port);
                midiHandler.InstallMidiInterface(hui.DawProtocolHandler);
                var actions = new CallbackDawActionHandler(3);
                var faders = new List<double>();
                actions.RegisterCallback(DawControlMessage.Fader, 5, value => faders.Add(((DoubleDawControlValue)value).Value));
                hui.DawProtocolHandler.InstallDawActionHandler(actions);

                // Fader 5 at position 766 (0 dB): MSB 0x5F, then LSB 0x60 on controller 32 + 5.
                midiHandler.Controller(0, 5, 0x5F);
                midiHandler.Controller(0, 37, 0x60);

                Assert.Single(faders);
                Assert.Equal(0.0, faders[0], 3);
            }
            finally
            {
                hui.Dispose();
            }
        }

        [Fact]
        public void HuiSwitchPressAndReleaseAreDifferentSequences()
        {
            var press = HuiInterfaceHelpers.MakeSwitchMsg(0x0e04, true);

            Assert.True(press.Equals(HuiInterfaceHelpers.MakeSwitchMsg(0x0e04, true)));
            Assert.False(press.Equals(HuiInterfaceHelpers.MakeSwitchMsg(0x0e04, false)));
        }

        [Fact]
        public void EqualHuiSequencesAreFoundAsOneKey()
        {
            var sent = new HashSet<PRIRORA.IpMidi.Midi.MidiSequence> { HuiInterfaceHelpers.MakeSwitchMsg(0x0e04, true) };

            Assert.Contains(HuiInterfaceHelpers.MakeSwitchMsg(0x0e04, true), sent);
        }
    }
}
