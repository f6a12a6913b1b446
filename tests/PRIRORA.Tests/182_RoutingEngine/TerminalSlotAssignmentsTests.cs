using System.Linq;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine
{
    public class TerminalSlotAssignmentsTests
    {
        private static readonly Terminal Port1 = new Terminal(new HostID(0x1830), 1);
        private static readonly Terminal Port2 = new Terminal(new HostID(0x1830), 2);

        [Fact]
        public void IncrementalAssignmentsNumberTheSlotsFromOnePastTheOffsetAndReplaceTheTerminalsEarlierOnes()
        {
            var registry = new TerminalSlotAssignmentRegistry<string>();
            registry.Assign(new TerminalSlot(Port2, 1), "other port");

            registry.RegisterIncrementalAssignmentsAtTerminal(Port1, new[] { "a", "b", "c" });
            registry.RegisterIncrementalAssignmentsAtTerminal(Port1, new[] { "x", "y" }, 4);

            var atPort1 = registry.GetAssignmentsAtTerminal(Port1);
            Assert.Equal(new short[] { 5, 6 }, atPort1.Keys.Select(slot => slot.Slot).OrderBy(slot => slot));
            Assert.Equal("y", registry.GetAssignment(new TerminalSlot(Port1, 6)));
            Assert.Null(registry.GetAssignment(new TerminalSlot(Port1, 1)));
            Assert.Equal("other port", registry.GetAssignment(new TerminalSlot(Port2, 1)));
        }
    }
}
