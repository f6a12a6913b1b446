using System.Runtime.InteropServices;
using global::HidLibrary;
using Xunit;

namespace PRIRORA.Tests.HidLibrary
{
    public class HidTopologyTests
    {
        // Root -> host controller -> root hub with ports 1..3, a nested hub on port 2.
        private static HidTopologyNode BuildTopology(out HidTopologyNode deviceOnHubPort, out HidTopologyNode deviceOnNestedHub)
        {
            var nestedHub = new HidTopologyNode(null, string.Empty);
            nestedHub.AddChild(string.Empty);
            nestedHub.AddChild("{nested-device-key}\\0001");

            var rootHub = new HidTopologyNode(null, string.Empty);
            rootHub.AddChild(string.Empty);
            rootHub.AddNode(nestedHub);
            rootHub.AddChild("{device-key}\\0000");

            var host = new HidTopologyNode(null, "host Controller");
            host.AddNode(rootHub);
            var root = new HidTopologyNode(null, "Root node");
            root.AddNode(host);

            deviceOnHubPort = rootHub.childNodes[2];
            deviceOnNestedHub = nestedHub.childNodes[1];
            return root;
        }

        [Fact]
        public void NodePathGivesThePortPositionsFromTheRootDown()
        {
            BuildTopology(out var device, out _);

            Assert.Equal(new[] { -1, 0, 0, 2 }, HidTopology.GetNodePathIndexes(device));
        }

        [Fact]
        public void NodePathCountsANestedHubAsItsPortAndGoesThroughIt()
        {
            var root = BuildTopology(out _, out var device);

            Assert.Equal(new[] { -1, 0, 0, 1, 1 }, HidTopology.GetNodePathIndexes(device));
            Assert.Equal(new[] { -1 }, HidTopology.GetNodePathIndexes(root));
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct PortRequest
        {
            public uint Port;
            public byte Flag;
        }

        [Fact]
        public void SerializeMessageLaysTheStructOutAsItsNativeBytes()
        {
            var bytes = HidTopology.SerializeMessage(new PortRequest { Port = 0x01020304, Flag = 0xAA });

            Assert.Equal(new byte[] { 0x04, 0x03, 0x02, 0x01, 0xAA }, bytes);
        }
    }
}
