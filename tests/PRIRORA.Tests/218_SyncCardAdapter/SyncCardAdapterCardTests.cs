using System;
using System.IO;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SyncCardAdapter
{
    /// <summary>
    /// The sync card adapter (the one per surface that SyncCardAdapterManager keeps, the start's "Sync Card Proxy
    /// Manager" step): a card registered with it feeds its GPI inputs into the adapter's GPIO port.
    /// </summary>
    [Collection("Console")]
    public class SyncCardAdapterCardTests
    {
        private sealed class TestCard : ISyncCard
        {
            public event EventHandler<RawMidiDataEventArgs> RawMidiDataArrived;
            public event EventHandler<GpiInputDataEventArgs> GpiInputDataArrived;
            public event EventHandler<TimecodeDataEventArgs> TimecodeDataArrived;
            public event EventHandler SyncCardDetected;
            public bool SyncCardIsDetected { get { return false; } }
            public bool SendMidiMessage(MidiMessage midiMessage) { return true; }
            public bool SendGpiOutputStates(GpioCollection gpiOuputStates) { return true; }
            public bool SendFrameRate(eFrameRate requested) { return true; }
            public bool SendTimecodeSource(TimecodeSourceNames source) { return true; }
            public void RaiseGpi(GpioCollection states) { GpiInputDataArrived(this, new GpiInputDataEventArgs { GpiInputData = states }); }
            public bool Subscribed { get { return RawMidiDataArrived != null || GpiInputDataArrived != null || TimecodeDataArrived != null || SyncCardDetected != null; } }
        }

        [Fact]
        public void RegisteredCardsGpiInputsReachTheAdaptersGpioPort()
        {
            var ports = Singleton<TimecodePortManager>.Instance;
            var before = ports.GetAllValidSources().Select(s => s.PortId).ToList();
            var output = new StringWriter();
            var console = Console.Out;
            var adapter = new PRIRORA.SyncCardAdapterLib.SyncCardAdapter(
                new SurfaceId(ConnectivityMode.MainSurface, 1), SubHostID.Gpi, SubHostID.Midi);
            try
            {
                var card = new TestCard();
                adapter.RegisterCard(card);
                card.RaiseGpi(new GpioCollection(new Gpio(3, Gpio.State.Set)));

                Console.SetOut(output);
                adapter.Show("");
            }
            finally
            {
                Console.SetOut(console);
                foreach (var id in ports.GetAllValidSources().Select(s => s.PortId).Except(before).ToList())
                    ports.Remove(id);
                adapter.Dispose();
            }

            string shown = output.ToString();
            Assert.Contains("Sync card registered: Yes", shown);
            string gpiLine = shown.Split('\n').Single(l => l.Contains("Last GPI Input data received:"));
            Assert.DoesNotContain("Nothing received", gpiLine);
        }

        [Fact]
        public void ADisposedAdapterNoLongerListensToItsCard()
        {
            var ports = Singleton<TimecodePortManager>.Instance;
            var before = ports.GetAllValidSources().Select(s => s.PortId).ToList();
            var adapter = new PRIRORA.SyncCardAdapterLib.SyncCardAdapter(
                new SurfaceId(ConnectivityMode.MainSurface, 1), SubHostID.Gpi, SubHostID.Midi);
            var card = new TestCard();
            try
            {
                adapter.RegisterCard(card);
                Assert.True(card.Subscribed);
            }
            finally
            {
                foreach (var id in ports.GetAllValidSources().Select(s => s.PortId).Except(before).ToList())
                    ports.Remove(id);
                adapter.Dispose();
            }

            Assert.False(card.Subscribed);
        }

        [Fact]
        public void ARateNoCardTookLeavesTheTimecodePortsRate()
        {
            var ports = Singleton<TimecodePortManager>.Instance;
            var before = ports.GetAllValidSources().Select(s => s.PortId).ToList();
            var adapter = new PRIRORA.SyncCardAdapterLib.SyncCardAdapter(
                new SurfaceId(ConnectivityMode.MainSurface, 1), SubHostID.Gpi, SubHostID.Midi);
            try
            {
                var port = ports.GetAllValidSources().Single(s => !before.Contains(s.PortId));
                ports.CurrentSource = new TimecodeSource(port.PortId, port.PortName, TimecodeSourceNames.Internal);
                Assert.Equal(new CFrameRate(eFrameRate.FPS25), ports.FrameRate);

                // 24 fps is a rate of the internal source, but no card is registered to take it.
                ports.FrameRate = new CFrameRate(eFrameRate.FPS24);

                Assert.Equal(new CFrameRate(eFrameRate.FPS25), ports.FrameRate);
            }
            finally
            {
                foreach (var id in ports.GetAllValidSources().Select(s => s.PortId).Except(before).ToList())
                    ports.Remove(id);
                adapter.Dispose();
            }
        }
    }
}
