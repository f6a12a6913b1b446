using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SyncCardInterface;
using Xunit;
using static PRIRORA.Tests.SyncCard.SyncCardBed;

namespace PRIRORA.Tests.SyncCard
{
    /// <summary>
    /// The surface's sync card on the stand-in FTDI bus, found by discovery and run by the sync
    /// card manager (the ISyncCard that the sync card client forwards to the server).
    /// </summary>
    [Collection("Console")]
    public class SyncCardTests
    {
        private static GpioCollection AllOff()
        {
            var states = new GpioCollection();
            for (int i = 1; i <= 12; i++)
                states.AddGpio(new Gpio(i, Gpio.State.NotSet));
            return states;
        }

        [Fact]
        public void DiscoveryStartsTheCardInItsMainProgramAndTheManagerReportsIt()
        {
            Start();

            Assert.True(Manager.SyncCardIsDetected);
            Assert.Equal(1, DetectedCount);
            var codes = Device.Since(0).Select(f => f.Item1).ToList();
            // Core status in boot mode, main program enabled, then main status.
            Assert.True(codes.IndexOf(0x70) < codes.IndexOf(0x71) && codes.IndexOf(0x71) < codes.IndexOf(0x20));
            var eeprom = Sent(0, 0x06);
            // MIDI timecode off, then the default (internal) source: the card's generator on its crystal.
            Assert.Equal(new byte[] { 49, 1 }, eeprom[0]);
            Assert.Equal(new byte[] { 1, 3 }, eeprom[1]);
            Assert.Equal(new byte[] { 2, 0 }, eeprom[2]);
        }

        [Fact]
        public void TheCardsMidiGpiAndTimecodeArriveAtTheManagersEvents()
        {
            Start();

            Device.Send(0x8D, 0x90, 0x3C, 0x7F);
            Assert.Equal(new byte[] { 0x90, 0x3C, 0x7F }, Next<RawMidiDataEventArgs>().RawMidiData);

            // GPI 1 is bit 0 of the first byte, GPI 12 bit 3 of the second.
            Device.Send(0x82, 0x01, 0x08, 0x00, 0x00);
            var gpis = Next<GpiInputDataEventArgs>().GpiInputData;
            Assert.Equal(12, gpis.GpioList.Count);
            Assert.Equal(new[] { 1, 12 }, gpis.GpioList.Where(g => g.Status == Gpio.State.Set).Select(g => g.Number));

            // Once-per-frame data: 01:02:03:04 in BCD at 25 fps (status 3 rate bits 0).
            Device.Send(0x90, 0x01, 0x02, 0x03, 0x04, 0x00, 0x00, 0x00, 0x00);
            var timecode = Next<TimecodeDataEventArgs>();
            Assert.Equal(new Timecode(new CFrameRate(25, false), 1, 2, 3, 4), timecode.Timecode);
        }

        private static int[] NextGpisSetAfter(int seen)
        {
            WaitFor(() => Events.ToArray().OfType<GpiInputDataEventArgs>().Count() > seen);
            var gpis = Events.ToArray().OfType<GpiInputDataEventArgs>().Last().GpiInputData;
            // The events seen are taken away, so the other cases wait for their own.
            while (Events.TryTake(out _)) { }
            return gpis.GpioList.Where(g => g.Status == Gpio.State.Set).Select(g => g.Number).ToArray();
        }

        [Fact]
        public void AFrameThatLostItsStartByteArrivesWithoutWaitingForTheNextFrame()
        {
            Start();
            int seen = Events.ToArray().OfType<GpiInputDataEventArgs>().Count();

            // GPI data whose STX was lost on the line, and nothing sent after it.
            Device.Device.Send(SyncCardDevice.Frame(0x82, 0x02, 0x00, 0x00, 0x00).Skip(1).ToArray());

            Assert.Equal(new[] { 2 }, NextGpisSetAfter(seen));
        }

        [Fact]
        public void AFixedLengthFrameThatLostItsLengthByteIsRecovered()
        {
            Start();
            int seen = Events.ToArray().OfType<GpiInputDataEventArgs>().Count();

            // GPI data (always four bytes) whose length byte was lost; its sum still counts it.
            var frame = SyncCardDevice.Frame(0x82, 0x01, 0x01, 0x00, 0x00).ToList();
            frame.RemoveAt(2);
            Device.Device.Send(frame.ToArray());

            Assert.Equal(new[] { 1, 9 }, NextGpisSetAfter(seen));
        }

        [Fact]
        public void TrackArmDataReadsTheTrackBytesAfterTheStatusByte()
        {
            Start();
            var card = typeof(global::PRIRORA.SyncCard.SyncCardManager)
                .GetProperty("IncreaseMenuItemAndAddCommand", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager);
            var midi = (global::PRIRORA.SyncCard.Midi.MidiPort)card.GetType().GetProperty("DetachAction").GetValue(card);
            var received = new BlockingCollection<global::PRIRORA.SyncCard.TrackArmDataEventArgs>();
            EventHandler<global::PRIRORA.SyncCard.TrackArmDataEventArgs> handler = (s, e) => received.Add(e);
            midi.ReceivedMidiTrackArmData += handler;
            try
            {
                // Count 3 (the status byte and two track bytes), status A1, tracks 1, 3 and 16 armed.
                Device.Send(0x8A, 0x03, 0x01, 0x05, 0x80);
                Assert.True(received.TryTake(out var args, 15000));

                Assert.Equal(new byte[] { 0x05, 0x80 }, args.Tracks);
                Assert.Equal(0x01, args.Status.Bits);
                Assert.Equal(global::PRIRORA.SyncCard.TrackArmDataEventArgs.ArmedStatus.Armed, args.IsTrackArmed(1));
                Assert.Equal(global::PRIRORA.SyncCard.TrackArmDataEventArgs.ArmedStatus.NotArmed, args.IsTrackArmed(2));
                Assert.Equal(global::PRIRORA.SyncCard.TrackArmDataEventArgs.ArmedStatus.Armed, args.IsTrackArmed(3));
                Assert.Equal(global::PRIRORA.SyncCard.TrackArmDataEventArgs.ArmedStatus.Armed, args.IsTrackArmed(16));
            }
            finally
            {
                midi.ReceivedMidiTrackArmData -= handler;
            }
        }

        [Fact]
        public void TheHostsMidiGpoAndTimecodeSourceRequestsReachTheCard()
        {
            Start();
            Assert.True(Manager.SendGpiOutputStates(AllOff()));
            int from = Device.Count;

            Assert.True(Manager.SendMidiMessage(MidiMessage.BuildFromRawBytes(new byte[] { 0xC0, 0x05 })));
            Assert.True(Manager.SendSingleGpiOututState(new Gpio(3, Gpio.State.Set)));
            Assert.True(Manager.SendTimecodeSource(TimecodeSourceNames.External));
            Assert.False(Manager.SendTimecodeSource(TimecodeSourceNames.Internal | TimecodeSourceNames.External));

            WaitFor(() => Sent(from, 0x05).Count == 1 && Sent(from, 0x03).Count == 1);
            Assert.Equal(new byte[] { 0xC0, 0x05 }, Sent(from, 0x05)[0]);
            // GPO 3 is bit 2 of the third byte; the other eleven outputs stay off.
            Assert.Equal(new byte[] { 0, 0, 0x04, 0 }, Sent(from, 0x03)[0]);
            // An external source is the timecode reader's LTC.
            Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 2, 2 } }, Sent(from, 0x06));
        }

        /// <summary>
        /// Runs the card's firmware update from a file of <paramref name="image"/>, with the card's
        /// loader answering the download mode request with <paramref name="downloadAck"/> (none when
        /// null), each data chunk with <paramref name="dataAck"/>, and the finish with its core status.
        /// </summary>
        private static bool UpdateFirmware(byte[] image, byte? downloadAck, byte dataAck)
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, image);
            var written = Device.Device.OnHostWrite;
            Device.Device.OnHostWrite = data =>
            {
                int from = Device.Count;
                written(data);
                foreach (var frame in Device.Since(from))
                {
                    if (frame.Item1 == 0x72 && downloadAck.HasValue)
                        Device.Send(0xFF, downloadAck.Value);
                    else if (frame.Item1 == 0x73)
                        Device.Send(0xFF, dataAck);
                    else if (frame.Item1 == 0x74)
                        Device.Send(0xF0, 0x01, 0x02, 0x20, 0x19, 0);
                }
            };
            try
            {
                return (bool)Call(Call(Manager, "get_IncreaseMenuItemAndAddCommand"), "ExtractSolution", file, null);
            }
            finally
            {
                Device.Device.OnHostWrite = written;
                File.Delete(file);
            }
        }

        [Fact]
        public void AFirmwareUpdateTheCardDoesNotAcceptLeavesTheCardCarryingTheHostsRequests()
        {
            Start();

            Assert.False(UpdateFirmware(new byte[40], null, 1));

            int from = Device.Count;
            Assert.True(Manager.SendMidiMessage(MidiMessage.BuildFromRawBytes(new byte[] { 0xC0, 0x07 })));
            WaitFor(() => Sent(from, 0x05).Count == 1);
            Assert.Equal(new byte[] { 0xC0, 0x07 }, Sent(from, 0x05)[0]);
        }

        [Fact]
        public void AFirmwareUpdateWhoseDataTheCardRefusesFailsAndStopsSending()
        {
            Start();
            int from = Device.Count;

            Assert.False(UpdateFirmware(new byte[40], 1, 0));

            // The first 16-byte chunk is refused: no further chunk goes out.
            Assert.Single(Sent(from, 0x73));
        }

        [Fact]
        public void AFrameRateTheCardCannotGenerateIsRefusedAndNothingIsWrittenToItsEeprom()
        {
            Start();
            int from = Device.Count;

            // 25 fps is not among the card's internal generator rates.
            Assert.False(Manager.SendFrameRate(eFrameRate.FPS25));

            Assert.Empty(Sent(from, 0x06));
        }

        [Fact]
        public void TheSyncCardCommandsSetOneGpoAndKeepTheOthers()
        {
            Start();
            Activator.CreateInstance(typeof(global::PRIRORA.SyncCard.SyncCardManager).Assembly.GetType("SyncCard.NodeStackDriveConverter"), Manager);
            var states = AllOff();
            states.AddGpio(new Gpio(9, Gpio.State.Set));
            Assert.True(Manager.SendGpiOutputStates(states));
            int from = Device.Count;

            var output = RunCommands("SYNCcard.GPO 13 1", "SYNCcard.GPO 2 1");

            Assert.Contains("\"num\" is out of range", output);
            WaitFor(() => Sent(from, 0x03).Count == 1);
            Assert.Equal(new byte[] { 0, 0x01, 0x02, 0 }, Sent(from, 0x03)[0]);
        }
    }
}
