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
