using System;
using System.Reflection;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class NodeNetworkStatusExtensionsTests
    {
        [Fact]
        public void ToNetworkStatus_OnlineStaysOnline_OfflineAndUnknownAreOffline()
        {
            MethodInfo toNetworkStatus = typeof(IChecksDetectedDevices).Assembly
                .GetType("PRIRORA.TempestDante.IODevice.NodeNetworkStatusExtensions", true)
                .GetMethod("ToNetworkStatus");

            Assert.Equal(NetworkStatus.Online, toNetworkStatus.Invoke(null, new object[] { NodeNetworkStatus.Online }));
            Assert.Equal(NetworkStatus.Offline, toNetworkStatus.Invoke(null, new object[] { NodeNetworkStatus.Offline }));
            Assert.Equal(NetworkStatus.Offline, toNetworkStatus.Invoke(null, new object[] { NodeNetworkStatus.Unknown }));
        }
    }
}
