using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.MidiUtilsLib;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.MidiUtilsLib.MidiV2;
using PRIRORA.NetworkTypes.TimecodeLib;
using Xunit;

namespace PRIRORA.Tests.MidiUtilsLib
{
    /// <summary>Records what the MIDI handler hands to its installed interface.</summary>
    internal class RecordingMidiInterface : IMidiInterface
    {
        public readonly List<string> Calls = new List<string>();
        public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
        public MidiHandler MidiHandler { get; set; }
        void Add(string s) { lock (Calls) Calls.Add(s); Received.Set(); }
        public void ReceiveNoteOn(int channel, int note, int velocity) => Add($"NoteOn {channel} {note} {velocity}");
        public void ReceiveNoteOff(int channel, int note, int velocity) => Add($"NoteOff {channel} {note} {velocity}");
        public void ReceiveAfterTouch(int channel, int note, int pressure) => Add($"AfterTouch {channel} {note} {pressure}");
        public void ReceiveController(int channel, int controller, int value) => Add($"Controller {channel} {controller} {value}");
        public void ReceiveChannelPressure(int channel, int value) => Add($"ChannelPressure {channel} {value}");
        public void ReceivePitchWheel(int channel, int controller, int value) => Add($"PitchWheel {channel} {controller} {value}");
        public void ReceiveQuarterFrame(byte[] data) => Add("QuarterFrame " + BitConverter.ToString(data));
        public void ReceiveRetransmit(byte[] data) => Add("Retransmit " + BitConverter.ToString(data));
        public void ReceiveRealtimeSystemExclusive(byte[] data) => Add("Realtime " + BitConverter.ToString(data));
        public void ReceivePriroraSystemExclusive(byte[] data) => Add("Prirora " + BitConverter.ToString(data));
        public void ReceiveDawSystemExclusive(byte[] data) => Add("Daw " + BitConverter.ToString(data));
    }

    /// <summary>Records what the MIDI handler writes to its port.</summary>
    internal class RecordingMidiPort : IMidiPort
    {
        public readonly List<(byte[] Data, int Delay)> Sent = new List<(byte[], int)>();
        public int Index => 0;
        public void TxMsg(byte[] data, int msDelayAfterSend = 0) => Sent.Add((data, msDelayAfterSend));
    }

    public class MidiHandlerTests
    {
        [Fact]
        public void ReceivedMessagesReachTheInstalledInterfaceByKind()
        {
            var handler = new MidiHandler(new RecordingMidiPort());
            var iface = new RecordingMidiInterface();
            handler.InstallMidiInterface(iface);

            handler.RxSingleMessage(new byte[] { 0x93, 60, 100 });
            handler.RxSingleMessage(new byte[] { 0xB1, 7, 64 });
            handler.RxSingleMessage(new byte[] { 0xF1, 0x23 });
            handler.RxSingleMessage(new byte[] { 0xF0, 0x7F, 0x01, 0xF7 });
            handler.RxSingleMessage(new byte[] { 0xF0, 0x2B, 0x02, 0xF7 });
            handler.RxSingleMessage(new byte[] { 0xF0, 0x00, 0x00, 0x66, 0xF7 });

            Assert.Same(handler, iface.MidiHandler);
            Assert.Equal(new[]
            {
                "NoteOn 3 60 100", "Controller 1 7 64", "QuarterFrame 23",
                "Realtime 7F-01", "Prirora 2B-02", "Daw 00-00-66"
            }, iface.Calls);
        }

        [Fact]
        public void ShortMessagesAndMessagesWithoutAnInterfaceAreDropped()
        {
            var handler = new MidiHandler(new RecordingMidiPort());
            handler.RxSingleMessage(new byte[] { 0x90, 60, 100 });

            var iface = new RecordingMidiInterface();
            handler.InstallMidiInterface(iface);
            handler.RxSingleMessage(new byte[] { 0x90, 60 });
            handler.RxSingleMessage(new byte[] { 0xF0, 0xF7 });

            Assert.Empty(iface.Calls);
        }

        [Fact]
        public void SongPositionIsNotDeliveredAsSysEx()
        {
            var handler = new MidiHandler(new RecordingMidiPort());
            var iface = new RecordingMidiInterface();
            handler.InstallMidiInterface(iface);

            handler.RxSingleMessage(new byte[] { 0xF2, 0x10, 0x20 });

            Assert.Empty(iface.Calls);
        }

        [Fact]
        public void ReplacingTheInterfaceRoutesToTheNewOneAndReleasesTheOld()
        {
            var handler = new MidiHandler(new RecordingMidiPort());
            var first = new RecordingMidiInterface();
            var second = new RecordingMidiInterface();
            handler.InstallMidiInterface(first);
            handler.InstallMidiInterface(second);

            handler.RxSingleMessage(new byte[] { 0x80, 1, 2 });

            Assert.Null(first.MidiHandler);
            Assert.Empty(first.Calls);
            Assert.Equal(new[] { "NoteOff 0 1 2" }, second.Calls);
        }

        [Fact]
        public void SequenceIsSentInOneWriteUntilADelay()
        {
            var port = new RecordingMidiPort();
            var handler = new MidiHandler(port);

            handler.TxMidiSequence(new MidiSequence(
                new NoteOnMessage(2, 60, 100),
                new ControlChangeMessage(2, 7, 64),
                new PriroraMidiTxDelayMessage(10),
                new PitchWheelMessage(0, 0x10, 0x40)));

            Assert.Equal(2, port.Sent.Count);
            Assert.Equal(new byte[] { 0x92, 60, 100, 0xB2, 7, 64 }, port.Sent[0].Data);
            Assert.Equal(10, port.Sent[0].Delay);
            Assert.Equal(new byte[] { 0xE0, 0x10, 0x40 }, port.Sent[1].Data);
            Assert.Equal(0, port.Sent[1].Delay);
        }

        [Fact]
        public void SingleThreadingHandlerDeliversOnItsQueueThread()
        {
            var handler = new SingleThreadingMidiHandler(new RecordingMidiPort());
            var iface = new RecordingMidiInterface();
            handler.InstallMidiInterface(iface);

            handler.RxSingleMessage(new byte[] { 0xD4, 33 });

            Assert.True(iface.Received.Wait(5000));
            Assert.Equal(new[] { "ChannelPressure 4 33" }, iface.Calls);
        }
    }

    public class MidiMsgIdTests
    {
        [Fact]
        public void StatusBytesMapToMessageIdsAndLengths()
        {
            Assert.Equal(MidiMsgId.NoteOn, MidiMsgIdEx.GetMidiMsgId(0x93));
            Assert.Equal(MidiMsgId.QuarterFrame, MidiMsgIdEx.GetMidiMsgId(0xF1));
            Assert.Equal(3, MidiMsgId.PitchWheel.Len());
            Assert.Equal(2, MidiMsgId.QuarterFrame.Len());
            Assert.Equal(-1, MidiMsgId.Sysex.Len());
        }
    }

    public class MtcHandlerTests
    {
        static (MidiHandler, List<TimecodeAndFrameRateEventArgs>) NewMtc()
        {
            var handler = new MidiHandler(new RecordingMidiPort());
            var mtc = new MtcHandler();
            var frames = new List<TimecodeAndFrameRateEventArgs>();
            mtc.FrameReceived += (s, e) => frames.Add(e);
            handler.InstallMidiInterface(mtc);
            return (handler, frames);
        }

        // 01:02:03:04 at 25 fps as eight quarter frames, in forward order.
        static readonly byte[] QuarterFrames = { 0x04, 0x10, 0x23, 0x30, 0x42, 0x50, 0x61, 0x72 };

        [Fact]
        public void EightQuarterFramesGiveATimecode()
        {
            var (handler, frames) = NewMtc();

            foreach (var q in QuarterFrames)
                handler.RxSingleMessage(new byte[] { 0xF1, q });

            var frame = Assert.Single(frames);
            Assert.Equal("01:02:03:04", frame.Timecode.ToString());
            Assert.Equal(25, frame.FrameRate.FrameRate);
            Assert.False(frame.IsPositionalLocate);
        }

        [Fact]
        public void IncompleteQuarterFrameSetIsDropped()
        {
            var (handler, frames) = NewMtc();

            foreach (var q in new byte[] { 0x04, 0x10, 0x23, 0x42, 0x50, 0x61, 0x72 })
                handler.RxSingleMessage(new byte[] { 0xF1, q });

            Assert.Empty(frames);
        }

        [Fact]
        public void FullFrameMessageGivesATimecode()
        {
            var (handler, frames) = NewMtc();

            handler.RxSingleMessage(new byte[] { 0xF0, 0x7F, 0x7F, 0x01, 0x01, 0x61, 0x02, 0x03, 0x04, 0xF7 });

            var frame = Assert.Single(frames);
            Assert.Equal(30, frame.FrameRate.FrameRate);
            Assert.False(frame.FrameRate.IsDropFrame);
            Assert.True(new Timecode(frame.FrameRate, 1, 2, 3, 4).Equals(frame.Timecode));
        }

        [Fact]
        public void LocateGivesAPositionalTimecodeAndHoldsOffQuarterFrames()
        {
            var (handler, frames) = NewMtc();

            handler.RxSingleMessage(new byte[] { 0xF0, 0x7F, 0x7F, 0x06, 0x44, 0x06, 0x01, 0x41, 0x02, 0x03, 0x04, 0x00, 0xF7 });
            foreach (var q in QuarterFrames)
                handler.RxSingleMessage(new byte[] { 0xF1, q });

            var frame = Assert.Single(frames);
            Assert.True(frame.IsPositionalLocate);
            Assert.Equal(30, frame.FrameRate.FrameRate);
            Assert.True(frame.FrameRate.IsDropFrame);
            Assert.True(new Timecode(frame.FrameRate, 1, 2, 3, 4).Equals(frame.Timecode));
        }

        [Fact]
        public void ShortFullFrameMessageIsRejected()
        {
            var (handler, frames) = NewMtc();

            handler.RxSingleMessage(new byte[] { 0xF0, 0x7F, 0x7F, 0x01, 0x01, 0x61, 0x02, 0x03, 0xF7 });

            Assert.Empty(frames);
        }
    }

    public class UmpMessageTranslatorTests
    {
        static int[] Words(params byte[] bytes)
        {
            var words = new int[bytes.Length / 4];
            for (int i = 0; i < words.Length; i++)
                words[i] = BitConverter.ToInt32(bytes, i * 4);
            return words;
        }

        [Fact]
        public void MidiV1ChannelVoiceUmpBecomesAMidiPacket()
        {
            var translator = new UmpMessageTranslator();

            var used = translator.BuildNextMidiPacket(Words(0x20, 0x93, 0x3C, 0x64), 0, 42UL, out var packet);

            Assert.Equal(1, used);
            Assert.Equal(42UL, packet.TimeStamp);
            Assert.Equal(new byte[] { 0x93, 0x3C, 0x64 }, packet.GetBytes());
        }

        [Fact]
        public void SplitSysExIsJoinedWithItsFramingBytes()
        {
            var payload = new List<byte> { 1, 2, 3, 4, 5, 6, 7, 8 };
            var start = UmpSysExMessageBuilder.MakeUmpSysExMessage(0, UmpSysExStatus.Start, 6, 0, payload);
            var end = UmpSysExMessageBuilder.MakeUmpSysExMessage(0, UmpSysExStatus.End, 2, 6, payload);
            var bytes = new byte[16];
            start.CopyTo(bytes, 0);
            end.CopyTo(bytes, 8);

            var used = new UmpMessageTranslator().BuildNextMidiPacket(Words(bytes), 0, 0UL, out var packet);

            Assert.Equal(4, used);
            Assert.Equal(new byte[] { 0xF0, 1, 2, 3, 4, 5, 6, 7, 8, 0xF7 }, packet.GetBytes());
        }

        [Fact]
        public void CompleteSysExEndsAtItsOwnPacket()
        {
            var complete = UmpSysExMessageBuilder.MakeUmpSysExMessage(0, UmpSysExStatus.Complete, 3, 0, new List<byte> { 1, 2, 3 });
            var bytes = new byte[12];
            complete.CopyTo(bytes, 0);
            new byte[] { 0x20, 0x93, 0x3C, 0x64 }.CopyTo(bytes, 8);

            var used = new UmpMessageTranslator().BuildNextMidiPacket(Words(bytes), 0, 0UL, out var packet);

            Assert.Equal(2, used);
            Assert.Equal(new byte[] { 0xF0, 1, 2, 3, 0xF7 }, packet.GetBytes());
        }

        [Fact]
        public void UnsupportedOrTruncatedUmpGivesNoPacketButItsLength()
        {
            var translator = new UmpMessageTranslator();

            var usedV2 = translator.BuildNextMidiPacket(Words(0x40, 0x90, 0x3C, 0x00, 0, 0, 0, 0), 0, 0UL, out var v2Packet);
            var start = UmpSysExMessageBuilder.MakeUmpSysExMessage(0, UmpSysExStatus.Start, 6, 0, new List<byte> { 1, 2, 3, 4, 5, 6 });
            translator.BuildNextMidiPacket(Words(start), 0, 0UL, out var truncated);

            Assert.Equal(2, usedV2);
            Assert.Null(v2Packet);
            Assert.Null(truncated);
        }
    }
}
