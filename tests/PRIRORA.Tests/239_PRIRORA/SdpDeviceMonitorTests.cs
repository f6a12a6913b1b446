using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using Xunit;

namespace PRIRORA.Tests.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// The SDP devices the server lists: its "SdpDeviceList" function (230's, at the console regularity) stands
    /// here as a simple function on the one process-wide assigner.
    /// </summary>
    [Collection("Console")]
    public class SdpDeviceMonitorTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ServerFunction : AssignerFunction
        {
            public ServerFunction(FunctionId id) : base(id, DisplayAs.DisplayAsSdpDeviceList, SdpDeviceListValueEventArgs.Empty) { }

            protected override void Input(ValueEventArgs e) { }
        }

        private static SdpDeviceListValueEventArgs List(params string[] names)
        {
            var list = new List<Tuple<int, SdpDeviceInformation>>();
            for (var i = 0; i < names.Length; i++)
                list.Add(Tuple.Create(i + 3, new SdpDeviceInformation(names[i])));
            return new SdpDeviceListValueEventArgs(list);
        }

        /// <summary>
        /// A listed device is found by name under the RTP SDP classification only; the same list again changes
        /// nothing, and a device gone from the list is dropped.
        /// </summary>
        [Fact]
        public void TheServersListIsFollowedAndItsDevicesFoundByNameUntilGone()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            var server = new ServerFunction(new FunctionId("SdpDeviceList", AssignerRegularity.PerConsole, AssignerRegularity.PerConsole.Min(), 0));
            var monitor = new SdpDeviceMonitor();
            var changes = 0;
            monitor.SdpDevicesChanged += (sender, e) => changes++;
            monitor.Initialise();
            var sdp = new Classification("RTP SDP");

            server.SendToDisplays(List("Stage A"));
            server.SendToDisplays(List("Stage A"));

            Assert.Equal("Stage A", monitor.GetMatchingSdpDeviceViewModel(sdp, "Stage A").Name);
            Assert.Null(monitor.GetMatchingSdpDeviceViewModel(new Classification("Dante"), "Stage A"));
            server.SendToDisplays(List());
            Assert.Null(monitor.GetMatchingSdpDeviceViewModel(sdp, "Stage A"));
            Assert.Equal(2, changes);
        }
    }
}
