using System;
using SolteRen.Browsing;
using SolteRen.ConMon;
using SolteRen.Routing;
using Xunit;
using DanteResult = SolteRen.Result;
using BrowsingDevice = SolteRen.Browsing.Device;

namespace PRIRORA.Tests.SolteRen
{
    public class MonitoringRequestTests
    {
        [Fact]
        public void MonitoringRequestNamesChannelDirectionAndStatus()
        {
            var request = new MonitoringMessageRequest(ChannelType.Metering, ChannelDirection.RX, true);

            Assert.EndsWith("[Metering][RX][True]", request.ToString());
            Assert.Throws<ArgumentException>(() => new MonitoringMessageRequest(ChannelType.None, ChannelDirection.RX, true));
        }

        [Fact]
        public void SubscriptionsHandlerWithoutClientHasNothing()
        {
            var handler = new ClientSubscriptionsHandler();

            Assert.Equal(0, handler.MaxSubscriptions);
            Assert.Null(handler.AllSubscriptions);
            Assert.Null(handler.GetSubscription(ChannelType.Status, "Mixer"));
            Assert.False(handler.IsGloballySubscribedOnChannel(ChannelType.Status));
        }
    }

    public class RoutingSubscriptionTests
    {
        [Fact]
        public unsafe void SubscriptionNamesChannelAtDevice()
        {
            var subscription = new Subscription("Mixer", "Ch1");
            var request = new global::SolteRen.Routing.SubscriptionRequest(subscription);

            Assert.Equal("Ch1@Mixer", subscription.ToString());
            Assert.Equal("Mixer", new string(subscription.DeviceNameChars));
            Assert.Equal("none@none", new Subscription(null, null).ToString());
            Assert.EndsWith(" Ch1@Mixer", request.ToString());
            Assert.Equal(IntPtr.Zero, request.RxChannelId);
        }

    }

    [Collection("Console")]
    public class BrowsingTests
    {
        private sealed class TestBrowser : Browser
        {
            public TestBrowser() : base(null, false) { }
            public void Confirm(ReconfirmRequest request) { Reconfirm(request); }
            protected override void OnNetworkChanged() { }
            protected override void OnNodeAdded(NetworkNode node) { }
            protected override void OnNodeModified(NetworkNode node) { }
            protected override void OnNodeRemoved(NetworkNode node) { }
        }

        [Fact]
        public void ReconfirmOfAnUnknownDeviceIsAnsweredAsInvalidData()
        {
            ReconfirmRequest answered = null;
            var request = new ReconfirmRequest("Mixer") { Callback = r => answered = r };

            Assert.Empty(BrowsingDevice.GetAllValidDevices());

            new TestBrowser().Confirm(request);

            Assert.Same(request, answered);
            Assert.True(request.ReceivedResponse);
            Assert.Equal(1u, request.ResponseCount);
            Assert.Equal(DanteResult.AUD_ERR_INVALIDDATA, request.Result);
        }
    }
}
