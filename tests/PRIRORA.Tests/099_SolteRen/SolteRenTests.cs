using System;
using System.Diagnostics;
using SolteRen.ConMon;
using SolteRen.Domains;
using SolteRen.Routing;
using Xunit;
using DanteEncoding = SolteRen.Encoding;
using DanteFormat = SolteRen.Format;
using DanteVersion = SolteRen.Version;
using DanteResult = SolteRen.Result;
using Id64 = SolteRen.Id64;
using DanteUtils = SolteRen.Utils;

namespace PRIRORA.Tests.SolteRen
{
    public class IdTests
    {
        [Fact]
        public void IdsAreEqualByTheirPaddedBytes()
        {
            var shortId = new Id64(new byte[] { 1, 2 });
            var fullId = new Id64(new byte[] { 1, 2, 0, 0, 0, 0, 0, 0 });

            Assert.True(shortId == fullId);
            Assert.Equal(fullId.GetHashCode(), shortId.GetHashCode());
            Assert.Equal("0102000000000000", shortId.ToString());
            Assert.True(shortId != new Id64(new byte[] { 2, 1 }));
        }

        [Fact]
        public void IdKeepsItsBytesWhenTheCallersArrayChanges()
        {
            byte[] bytes = { 1, 2, 3, 4, 5, 6, 7, 8 };
            var id = new Id64(bytes);
            var set = new System.Collections.Generic.HashSet<Id64> { id };

            bytes[0] = 9;

            Assert.Equal("0102030405060708", id.ToString());
            Assert.Contains(new Id64(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }), set);
        }

        [Fact]
        public void IdsOfDifferentKindsAreNotEqual()
        {
            byte[] bytes = { 1, 2, 3, 4, 5, 6, 7, 8 };

            Assert.False(new Id64(bytes).Equals((object)new VendorId(bytes)));
        }

        [Fact]
        public void IdLongerThanItsKindIsRejected()
        {
            Assert.Throws<ArgumentException>(() => new Id64(new byte[9]));
            Assert.Throws<ArgumentNullException>(() => new Id64(null));
        }

        [Fact]
        public void DomainUuidsTellAdHocFromManaged()
        {
            Assert.True(DanteDomainUuid.AdHoc.IsAdHocDomainUuid);
            Assert.False(DanteDomainUuid.AdHoc.IsManagedDomainUuid);
            Assert.False(DanteDomainUuid.None.IsAdHocDomainUuid);
            Assert.False(DanteDomainUuid.None.IsManagedDomainUuid);
            Assert.True(new DanteDomainUuid(new byte[] { 0x42 }).IsManagedDomainUuid);
        }
    }

    public class FormatTests
    {
        [Fact]
        public void EncodingsTellPcmFromRaw()
        {
            var pcm24 = new DanteEncoding(24);
            var raw = new DanteEncoding(100);

            Assert.True(pcm24.IsPcm);
            Assert.Equal(3, pcm24.PcmWidthInBytes);
            Assert.Equal("PCM24", pcm24.ToString());
            Assert.False(raw.IsPcm);
            Assert.Equal("raw100", raw.ToString());
        }

        [Fact]
        public void FormatsAreEqualByRateAndEncoding()
        {
            var format = new DanteFormat(48000, DanteEncoding.Pcm24);

            Assert.True(format.Equals(new DanteFormat(48000, DanteEncoding.Pcm24)));
            Assert.False(format.Equals(new DanteFormat(96000, DanteEncoding.Pcm24)));
            Assert.False(format.Equals(null));
            Assert.True(format.IsValid);
            Assert.False(new DanteFormat(0, DanteEncoding.Pcm24).IsValid);
        }

        [Fact]
        public void VersionsPackMajorMinorBugfix()
        {
            var version = new DanteVersion(1, 2, 3);

            Assert.Equal(0x01020003u, version.Packed);
            Assert.Equal("1.2.3", version.ToString());
            Assert.Equal(new DanteVersion(0, 0, 0), DanteVersion.Null);
        }
    }

    public class ResultTests
    {
        [Fact]
        public void RoutineResultsAreTracedQuietly()
        {
            Assert.Equal(TraceEventType.Verbose, DanteUtils.ResultToTraceEventType(DanteResult.AUD_ERR_TIMEDOUT));
            Assert.Equal(TraceEventType.Verbose, DanteUtils.ResultToTraceEventType(DanteResult.PRIRORA_ERR_CANCELLED));
            Assert.Equal(TraceEventType.Error, DanteUtils.ResultToTraceEventType(DanteResult.AUD_ERR_SYSTEM));
            Assert.Equal(TraceEventType.Information, DanteUtils.ResultToTraceEventType(DanteResult.AUD_ERR_RANGE));
            Assert.Equal(TraceEventType.Verbose, DanteUtils.ResultToTraceEventType(56u));
        }
    }

    public class ConMonTests
    {
        [Fact]
        public void ChannelTypesAreLookedUpByName()
        {
            Assert.Equal(ChannelType.Metering, NamedChannelType.GetChannelType("metering"));
            Assert.Equal("keepalive", NamedChannelType.GetName(ChannelType.KeepAlive));
            Assert.Equal(ChannelType.None, NamedChannelType.GetChannelType("Control"));
            Assert.Equal(string.Empty, NamedChannelType.GetName(ChannelType.None));
        }

        [Fact]
        public void PayloadIsDumpedInGroupsOfEight()
        {
            var payload = new MessagePayload(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 0xAB });

            Assert.Equal("00|01|02|03|04|05|06|07 AB|", payload.GetDataAsString());
            Assert.Equal("Payload [Length: 9]", payload.ToString());
        }

        [Fact]
        public unsafe void SubscriptionRequestKeepsTheDeviceNameNativeUntilDisposed()
        {
            var request = new global::SolteRen.ConMon.SubscriptionRequest(ChannelType.Metering, "Mixer");

            Assert.Equal("Mixer", new string(request.DeviceNameChars));
            Assert.EndsWith("[Mixer][Metering]", request.ToString());

            request.Dispose();

            Assert.True(request.DeviceNameChars == null);
        }

        [Fact]
        public void TxMessageRequestNeedsAMessage()
        {
            var message = new TxMessage(new VendorId(new byte[] { 1 }), new MessagePayload(new byte[] { 1 }), "query");

            Assert.Throws<ArgumentNullException>(() => new TxMessageRequest(null));
            Assert.Contains("[txmsg: ", new TxMessageRequest(message, 100).ToString());
        }

    }

    public class RequestTests
    {
        [Fact]
        public void SubscriptionBatchesAreRoutingRequests()
        {
            var batch = new BatchDanteSubscriptionRequest(new System.Collections.Generic.Dictionary<RxChannel, DanteSubscription>());

            Assert.True(batch.IsRoutingRequest);
            Assert.EndsWith("[0]", batch.ToString());
        }

        [Fact]
        public void ValueRequestShowsItsValue()
        {
            Assert.EndsWith("[5]", new global::SolteRen.ValueRequest<int>(5).ToString());
            Assert.EndsWith("[]", new global::SolteRen.ValueRequest<string>(null).ToString());
        }
    }

    public class RoutingTests
    {
        [Fact]
        public unsafe void DanteSubscriptionNamesChannelAtDevice()
        {
            var subscription = new DanteSubscription("Mixer", "Ch1");

            Assert.Equal("Ch1@Mixer", subscription.ToString());
            Assert.Equal("Mixer", new string(subscription.DeviceNameChars));
            Assert.Equal("Ch1", new string(subscription.ChannelNameChars));
            Assert.Equal("none@none", DanteSubscription.Blank.ToString());
            Assert.True(DanteSubscription.Blank.DeviceNameChars == null);

            subscription.Dispose();

            Assert.True(subscription.DeviceNameChars == null);
        }

        [Fact]
        public unsafe void ApplyStringRequestKeepsTheStringNative()
        {
            var request = new ApplyStringRequest("Vocal 1");

            Assert.Equal("Vocal 1", request.String);
            Assert.Equal("Vocal 1", new string(request.StringChars));
        }
    }
}
