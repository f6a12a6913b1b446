using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SyncCardInterface;
using Xunit;

namespace PRIRORA.Tests.SyncCardInterface
{
    /// <summary>
    /// The sync card service contract: a client opens a session, subscribes for a surface and
    /// pushes the card's MIDI and timecode data one way to the service.
    /// </summary>
    [Collection("HostNetwork")]
    public class SyncCardServiceContractTests
    {
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class Service : ISyncCardService
        {
            public short Subscribed = -1;
            public RawMidiDataEventArgs Midi;
            public TimecodeDataEventArgs Timecode;
            public readonly CountdownEvent Arrived = new CountdownEvent(2);

            public int SyncCardServiceVersion() => 7;
            public void Subscribe(short surfaceId) => Subscribed = surfaceId;
            public void RawMidiDataArrived(short surfaceId, RawMidiDataEventArgs e) { Midi = e; Arrived.Signal(); }
            public void GpiInputDataArrived(short surfaceId, GpiInputDataEventArgs e) { }
            public void TimecodeDataArrived(short surfaceId, TimecodeDataEventArgs e) { Timecode = e; Arrived.Signal(); }
            public void SyncCardDetected(short surfaceId) { }
            public int KeepAliveVersion() => 1;
            public string KeepAlive(string message) => message;
            public void OneWayKeepAlive(string message) { }
        }

        private class Callback : ISyncCardServiceCallback
        {
            public int SyncCardServiceCallbackVersion() => 1;
            public bool SendMidiMessage(MidiMessage midiMessage) => true;
            public bool SendGpiOutputStates(GpioCollection gpiOuptutStates) => true;
            public bool SendFrameRate(eFrameRate requestedFrameRate) => true;
            public bool SendTimecodeSource(TimecodeSourceNames timecodeSource) => true;
            public int KeepAliveVersion() => 1;
            public string KeepAlive(string message) => message;
            public void OneWayKeepAlive(string message) { }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void CardDataReachesTheServiceOverADuplexSession()
        {
            var service = new Service();
            var address = new Uri($"net.tcp://127.0.0.1:{FreePort()}/SyncCardService");
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(ISyncCardService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            var factory = new DuplexChannelFactory<ISyncCardService>(new InstanceContext(new Callback()),
                new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            try
            {
                ISyncCardService client = factory.CreateChannel();
                Assert.Equal(7, client.SyncCardServiceVersion());
                client.Subscribe(3);
                var frameRate = new CFrameRate(eFrameRate.FPS25);
                client.RawMidiDataArrived(3, new RawMidiDataEventArgs { RawMidiData = new byte[] { 0xF0, 0x7F, 0xF7 } });
                client.TimecodeDataArrived(3, new TimecodeDataEventArgs { FrameRate = frameRate, Timecode = new Timecode(frameRate, 1, 2, 3, 4) });

                Assert.True(service.Arrived.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(3, service.Subscribed);
                Assert.Equal(new byte[] { 0xF0, 0x7F, 0xF7 }, service.Midi.RawMidiData);
                Assert.Equal(frameRate, service.Timecode.FrameRate);
                Assert.Equal(new Timecode(frameRate, 1, 2, 3, 4), service.Timecode.Timecode);
                ((ICommunicationObject)client).Abort();
            }
            finally
            {
                factory.Abort();
                host.Abort();
            }
        }
    }

    public class SyncCardDataTests
    {
        [Fact]
        public void RawMidiDataPrintsAsAHexDumpOfSixteenBytesALine()
        {
            var data = new byte[20];
            data[0] = 0xF0;
            data[16] = 0x41;
            var e = new RawMidiDataEventArgs { RawMidiData = data };

            string[] lines = e.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Equal(2, lines.Length);
            Assert.StartsWith("00000000   F0 00", lines[0]);
            Assert.StartsWith("00000010   41 00 00 00", lines[1]);
        }

        [Fact]
        public void DefaultTimecodeSourceIsOneTheCardSupports()
        {
            Assert.True(SyncCardConstants.DefaultTimecodeSource.ValidSourceToSet(SyncCardConstants.SupportedSourceNames));
            Assert.True(TimecodeSourceNames.External.ValidSourceToSet(SyncCardConstants.SupportedSourceNames));
            Assert.False((SyncCardConstants.SupportedSourceNames).ValidSourceToSet(SyncCardConstants.SupportedSourceNames));
        }
    }
}
