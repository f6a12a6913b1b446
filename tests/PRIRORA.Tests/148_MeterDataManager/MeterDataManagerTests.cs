using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataManager;
using PRIRORA.MeterDataManager.Services;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.MeterDataManager
{
    /// <summary>
    /// The meter data forwarder as the program's start makes it (one per process: its commands, its
    /// endpoint services and its source listeners are process-wide), with the commands typed on the
    /// console. Each test forwards to UDP ports of its own on 127.0.0.1.
    /// </summary>
    [Collection("Console")]
    public class MeterDataForwarderTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<MeterDataForwarder> s_forwarder = new Lazy<MeterDataForwarder>(() =>
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            // The connectivity mode listener that the forwarder's services make needs an assigner.
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            return new MeterDataForwarder();
        });

        private static MeterDataForwarder Forwarder => s_forwarder.Value;

        private static string Type(params string[] lines) => InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);

        private static UdpClient Destination(out string endpoint)
        {
            var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            client.Client.ReceiveTimeout = 5000;
            endpoint = "127.0.0.1:" + ((IPEndPoint)client.Client.LocalEndPoint).Port;
            return client;
        }

        private static byte[] Receive(UdpClient destination)
        {
            IPEndPoint from = null;
            return destination.Receive(ref from);
        }

        private static uint ReceivePacketIndex()
        {
            string shown = Type("FORWarder RECIDX");
            return uint.Parse(shown.Substring(shown.IndexOf("Receive packet index: ", StringComparison.Ordinal) + 22).Split('\r', '\n')[0]);
        }

        [Fact]
        public void MeterDataFromTheMeterDataManagerSourceGoesToTheEndpointsTypedOnTheConsole()
        {
            using (var destination = Destination(out string endpoint))
            using (var sender = new UdpClient())
            {
                _ = Forwarder;
                Assert.Contains("Forwarder: \"" + endpoint + "\"", Type("FORWarder ADD " + endpoint, "FORWarder FOrwarders"));

                // The meter data manager source listens on its port for the address it is given.
                Forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.MeterDataManager, "127.0.0.1");
                byte[] packet = { 7, 1, 2, 3 };
                destination.Client.ReceiveTimeout = 200;
                byte[] received = null;
                for (var until = DateTime.UtcNow.AddSeconds(10); received == null && DateTime.UtcNow < until;)
                {
                    sender.Send(packet, packet.Length, "127.0.0.1", 15867);
                    try { received = Receive(destination); }
                    catch (SocketException) { }
                }
                Assert.Equal(packet, received);

                Assert.DoesNotContain(endpoint, Type("FORWarder REM " + endpoint, "FORWarder FOrwarders"));
            }
        }

        [Fact]
        public void TheOtherDspSourceIsForwardedOnlyOnceTheActiveOneIsSilentFor200Ms()
        {
            using (var destination = Destination(out string endpoint))
            {
                Forwarder.SetNewForwardEndPointList(new HashSet<string> { endpoint });
                Thread.Sleep(250);
                uint before = ReceivePacketIndex();

                Forwarder.ProcessIncomingMeterData(ForwardedMeterSource.DspPrimary, new byte[] { 1 });
                Forwarder.ProcessIncomingMeterData(ForwardedMeterSource.DspSecondary, new byte[] { 2 });
                Thread.Sleep(250);
                Forwarder.ProcessIncomingMeterData(ForwardedMeterSource.DspSecondary, new byte[] { 3 });
                Forwarder.ProcessIncomingMeterData(ForwardedMeterSource.DspPrimary, new byte[] { 4 });
                Forwarder.ProcessIncomingMeterData(ForwardedMeterSource.DawControl, new byte[] { 5 });

                Assert.Equal(new byte[] { 1 }, Receive(destination));
                Assert.Equal(new byte[] { 3 }, Receive(destination));
                Assert.Equal(new byte[] { 5 }, Receive(destination));
                Assert.Equal(before + 3, ReceivePacketIndex());
                Assert.Contains("DspPrimary: \"NULL!\" (fallback)", Type("FORWarder SENDER"));
            }
        }

        [Fact]
        public void ANewEndpointListReplacesTheOldOneAndSkipsEndpointsThatAreNotAddressAndPort()
        {
            using (var kept = Destination(out string keptEndpoint))
            using (var dropped = Destination(out string droppedEndpoint))
            {
                Forwarder.SetNewForwardEndPointList(new HashSet<string> { keptEndpoint, droppedEndpoint });
                Forwarder.SetNewForwardEndPointList(new HashSet<string> { keptEndpoint, "127.0.0.1", "127.0.0.1:port" });

                string shown = Type("FORWarder FOrwarders");
                Assert.Contains("EndPoints=1", shown);
                Assert.Contains(keptEndpoint, shown);
                Assert.DoesNotContain(droppedEndpoint, shown);
            }
        }

        /// <summary>
        /// The local receivers subscribe their endpoints with the meter data distributor service (over
        /// net.pipe, which Mono lacks): the test makes the call the service host would make.
        /// </summary>
        [Fact]
        public void AnEndpointSubscribedWithTheDistributorServiceGetsTheMeterDataUntilItUnsubscribes()
        {
            using (var destination = Destination(out string endpoint))
            {
                _ = Forwarder;
                var services = (MeterDataEndpointService[])typeof(MeterDataEndpointServicesManager)
                    .GetField("endpointServices", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(Singleton<MeterDataEndpointServicesManager>.Instance);
                var distributor = services.Single(s => s is PRIRORA.MeterDataServices.IMeterDataDistributorService);

                distributor.SubscribeForMeterData(endpoint);
                Forwarder.ProcessIncomingMeterData(ForwardedMeterSource.MeterDataManager, new byte[] { 9, 9 });
                Assert.Equal(new byte[] { 9, 9 }, Receive(destination));
                Assert.Contains(endpoint, Type("Services Show"));

                distributor.UnsubscribeForMeterData(endpoint);
                Assert.DoesNotContain(endpoint, Type("FORWarder FOrwarders"));
            }
        }
    }
}
