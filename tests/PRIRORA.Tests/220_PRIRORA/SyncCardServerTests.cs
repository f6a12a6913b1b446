using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SyncCardClient;
using PRIRORA.SyncCardInterface;
using PRIRORA.SyncCardServer;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SyncCardServer
{
    /// <summary>
    /// The sync card service between a surface's card and the audio server's handler for that
    /// surface: the service (220) is hosted on net.tcp (Mono has no net.pipe), the surface side is
    /// a duplex channel with the client's own callback handler (219). Mono's duplex channel only
    /// takes the server's calls back while a call of its own is waiting, so the server-to-card
    /// direction is tested at the callback handler (219's tests).
    /// </summary>
    [Collection("HostNetwork")]
    public class SyncCardServerTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private static int s_nextIndex = 10;

        /// <summary>The card of the surface; the server's calls back do not reach it here.</summary>
        private sealed class IdleCard : ISyncCard
        {
            public event EventHandler<RawMidiDataEventArgs> RawMidiDataArrived;
            public event EventHandler<GpiInputDataEventArgs> GpiInputDataArrived;
            public event EventHandler<TimecodeDataEventArgs> TimecodeDataArrived;
            public event EventHandler SyncCardDetected;
            public bool SyncCardIsDetected => false;

            public bool SendMidiMessage(MidiMessage midiMessage) => true;
            public bool SendGpiOutputStates(GpioCollection gpiOuputStates) => true;
            public bool SendFrameRate(eFrameRate requested) => true;
            public bool SendTimecodeSource(TimecodeSourceNames source) => true;
        }

        private sealed class Surface : IDisposable
        {
            private readonly DuplexChannelFactory<ISyncCardService> m_factory;
            public readonly ISyncCardService Service;

            public Surface(Uri address, IdleCard card)
            {
                m_factory = new DuplexChannelFactory<ISyncCardService>(
                    new InstanceContext(new SyncCardServiceCallbackHandler(card)),
                    new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
                Service = m_factory.CreateChannel();
            }

            public void Dispose()
            {
                ((ICommunicationObject)Service).Abort();
                m_factory.Abort();
            }
        }

        private static Uri Host(out ServiceHost host)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = new Uri($"net.tcp://127.0.0.1:{port}/SyncCardService");
            host = new ServiceHost(typeof(SyncCardService));
            host.AddServiceEndpoint(typeof(ISyncCardService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return address;
        }

        private static SurfaceId NewSurfaceId() => new SurfaceId(ConnectivityMode.Internal, Interlocked.Increment(ref s_nextIndex));

        [Fact]
        public void ASurfacesCardDataReachesItsHandler()
        {
            var address = Host(out var host);
            var surfaceId = NewSurfaceId();
            ISyncCard handler = Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(surfaceId);
            var midi = new BlockingCollection<RawMidiDataEventArgs>();
            var timecode = new BlockingCollection<TimecodeDataEventArgs>();
            handler.RawMidiDataArrived += (s, e) => midi.Add(e);
            handler.TimecodeDataArrived += (s, e) => timecode.Add(e);
            try
            {
                using (var surface = new Surface(address, new IdleCard()))
                {
                    Assert.Equal(2, surface.Service.SyncCardServiceVersion());
                    surface.Service.Subscribe(surfaceId);

                    var frameRate = new CFrameRate(eFrameRate.FPS25);
                    surface.Service.RawMidiDataArrived(surfaceId, new RawMidiDataEventArgs { RawMidiData = new byte[] { 0xF0, 0x7F, 0xF7 } });
                    surface.Service.TimecodeDataArrived(surfaceId, new TimecodeDataEventArgs { FrameRate = frameRate, Timecode = new Timecode(frameRate, 1, 2, 3, 4) });
                    surface.Service.SyncCardDetected(surfaceId);

                    Assert.True(midi.TryTake(out var midiData, Wait));
                    Assert.Equal(new byte[] { 0xF0, 0x7F, 0xF7 }, midiData.RawMidiData);
                    Assert.True(timecode.TryTake(out var timecodeData, Wait));
                    Assert.Equal(new Timecode(frameRate, 1, 2, 3, 4), timecodeData.Timecode);
                    Assert.True(SpinWait.SpinUntil(() => handler.SyncCardIsDetected, Wait));
                }
            }
            finally
            {
                host.Abort();
            }
        }

        [Fact]
        public void AHandlerSendsNothingWithoutASubscriberAndRefusesAnUnsupportedSource()
        {
            ISyncCard handler = Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(NewSurfaceId());

            Assert.False(handler.SendFrameRate(eFrameRate.FPS24));
            Assert.False(handler.SendTimecodeSource(TimecodeSourceNames.Internal | TimecodeSourceNames.External));
            Assert.Throws<ArgumentException>(() => Singleton<SyncCardServiceManager>.Instance.AddSyncCardHandler(new SurfaceId(ConnectivityMode.Internal, s_nextIndex)));
        }
    }
}
