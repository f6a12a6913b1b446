using System;
using System.Collections.Generic;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SyncCardClient;
using PRIRORA.SyncCardInterface;
using Xunit;

namespace PRIRORA.Tests.SyncCardClient
{
    /// <summary>
    /// The surface side of the sync card service: the server's requests reach the card through
    /// the callback handler, which answers with the card's result and never throws back.
    /// </summary>
    public class SyncCardServiceCallbackHandlerTests
    {
        private sealed class Card : ISyncCard
        {
            public bool Accepts = true;
            public bool Throws;
            public readonly List<object> Received = new List<object>();

            public event EventHandler<RawMidiDataEventArgs> RawMidiDataArrived;
            public event EventHandler<GpiInputDataEventArgs> GpiInputDataArrived;
            public event EventHandler<TimecodeDataEventArgs> TimecodeDataArrived;
            public event EventHandler SyncCardDetected;
            public bool SyncCardIsDetected => false;

            private bool Take(object value)
            {
                if (Throws)
                {
                    throw new InvalidOperationException("card gone");
                }
                Received.Add(value);
                return Accepts;
            }

            public bool SendMidiMessage(MidiMessage midiMessage) => Take(midiMessage);
            public bool SendGpiOutputStates(GpioCollection gpiOuputStates) => Take(gpiOuputStates);
            public bool SendFrameRate(eFrameRate requested) => Take(requested);
            public bool SendTimecodeSource(TimecodeSourceNames source) => Take(source);
        }

        [Fact]
        public void TheCardsRefusalOrFailureIsAnsweredAsFalse()
        {
            var card = new Card();
            var handler = new SyncCardServiceCallbackHandler(card);

            Assert.True(handler.SendFrameRate(eFrameRate.FPS2997));
            card.Accepts = false;
            Assert.False(handler.SendFrameRate(eFrameRate.FPS24));
            card.Throws = true;
            Assert.False(handler.SendFrameRate(eFrameRate.FPS25));

            Assert.Equal(new object[] { eFrameRate.FPS2997, eFrameRate.FPS24 }, card.Received);
        }

        [Fact]
        public void ATimecodeSourceTheCardDoesNotSupportNeverReachesIt()
        {
            var card = new Card();
            var handler = new SyncCardServiceCallbackHandler(card);

            Assert.False(handler.SendTimecodeSource(TimecodeSourceNames.Internal | TimecodeSourceNames.External));
            Assert.False(handler.SendTimecodeSource((TimecodeSourceNames)4));
            Assert.True(handler.SendTimecodeSource(TimecodeSourceNames.External));

            Assert.Equal(new object[] { TimecodeSourceNames.External }, card.Received);
        }
    }

    /// <summary>
    /// The surface ID the client manager waits for before it subscribes and sends the card's data.
    /// </summary>
    public class SurfaceIdTests
    {
        [Fact]
        public void TheSurfaceIdIsKnownOnceModeAndIndexAreAndOnlyChangesAreTold()
        {
            var manager = NetworkConnectionManager.Instance;
            int told = 0;
            EventHandler onChanged = (sender, e) => told++;
            manager.SurfaceIdChanged += onChanged;
            try
            {
                Assert.Null(manager.GetSurfaceId());
                manager.SetConnectionIndex(3);
                Assert.Null(manager.GetSurfaceId());
                Assert.Equal(0, told);

                manager.SetConnectivityMode(ConnectivityMode.Internal);
                Assert.Equal(new SurfaceId(ConnectivityMode.Internal, 3), manager.GetSurfaceId());
                Assert.Equal(1, told);

                manager.SetConnectionIndex(3);
                Assert.Equal(1, told);
                manager.SetConnectionIndex(4);
                Assert.Equal(new SurfaceId(ConnectivityMode.Internal, 4), manager.GetSurfaceId());
                Assert.Equal(2, told);
            }
            finally
            {
                manager.SurfaceIdChanged -= onChanged;
            }
        }
    }
}
