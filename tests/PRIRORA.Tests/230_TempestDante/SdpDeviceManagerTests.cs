using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class SdpDeviceManagerTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static void DrainDriverOperationQueue()
        {
            using (var done = new ManualResetEvent(false))
            {
                DriverOperationQueue.Instance.EnqueueAction(() => done.Set());
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void OnImportsSatisfied_GivesEachOnlineSdpHostADeviceAndPublishesTheList()
        {
            var sdpHost = new Host("Stream B", new DeviceID("1a2b3c4d5e6f"), SdpDevice.Classification);
            // Hosts other tests left registered without a classification read as unclassified while the manager scans.
            PropertyInfo classification = typeof(Host).GetProperty("Classification");
            var unclassified = NetManager.Instance.Hosts.AllHosts.Where(host => host.Classification == null).ToArray();
            foreach (var host in unclassified)
                classification.SetValue(host, Classification.None);
            NetManager.Instance.Domains.Register(sdpHost);
            SdpDeviceManager previous = SdpDeviceManager.Instance;
            SdpDeviceManager manager = null;
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                sdpHost.NetStatus = NetworkStatus.Online;
                manager = (SdpDeviceManager)Activator.CreateInstance(typeof(SdpDeviceManager), true);

                manager.OnImportsSatisfied();
                DrainDriverOperationQueue();

                Assert.Same(manager, SdpDeviceManager.Instance);
                var listFunction = (AssignerFunction)typeof(SdpDeviceManager).GetField("sdpDeviceListFunction", Private).GetValue(manager);
                Assert.Equal("SdpDeviceList", listFunction.Name);
                var list = Assert.IsType<SdpDeviceListValueEventArgs>(listFunction.LastDisplayedValue).SdpDeviceInformationValue;
                var entry = Assert.Single(list);
                Assert.Equal(0, entry.Item1);
                Assert.Equal("Stream B", entry.Item2.Name);

                // A second scan (a snapshot loaded) adds nothing for a host already tracked.
                manager.OnImportsSatisfied();
                DrainDriverOperationQueue();
                Assert.Single(((SdpDeviceListValueEventArgs)listFunction.LastDisplayedValue).SdpDeviceInformationValue);
            }
            finally
            {
                if (manager != null)
                {
                    var handler = (EventHandler<EventArgs>)Delegate.CreateDelegate(typeof(EventHandler<EventArgs>), manager, "OnLoadedSnapshot");
                    NetManager.Instance.Snapshotter.LoadedSnapshot -= handler;
                    NetManager.Instance.Snapshotter.LoadedSnapshot -= handler;
                }
                typeof(SdpDeviceManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, previous);
                NetManager.Instance.Domains.Deregister(sdpHost.Address).ToArray();
                foreach (var host in unclassified)
                    classification.SetValue(host, null);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void PublishDeployment_MapsSolraLorStatusBackToTheNodeStatus()
        {
            MethodInfo publishDeployment = typeof(SdpDeviceManager).Assembly
                .GetType("PRIRORA.TempestDante.IODevice.ProcessDictionaryActivityQueue", true)
                .GetMethod("PublishDeployment");

            Assert.Equal(NodeNetworkStatus.Online, publishDeployment.Invoke(null, new object[] { NetworkStatus.Online }));
            Assert.Equal(NodeNetworkStatus.Offline, publishDeployment.Invoke(null, new object[] { NetworkStatus.Offline }));
        }
    }
}
