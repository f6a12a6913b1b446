using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine.Streaming
{
    public static class TerminalSlotAssignmentRegistryExtensions
    {
        /// <summary>
        /// Special case method that assigns the registry value based on the index of the
        /// enumerated object
        /// The order of the specified objects is asserted to match what we've used previously.
        /// </summary>
        public static void RegisterIncrementalAssignmentsAtTerminal<T>(
          this TerminalSlotAssignmentRegistry<T> registry, Terminal terminal,
          IEnumerable<T> objectsToAssign, uint assignmentIndexOffset = 0)
        {
            // remove any existing streams for that range
            registry.DeregisterAllAssignmentsAtTerminal(terminal);

            // Slots are the enumeration index plus offset plus 1; with offset 4 the third object
            // gets slot 7. The sum is cast to short without a range check, and ToDictionary throws
            // on a duplicate slot.
            Dictionary<TerminalSlot, T> assignments =
                objectsToAssign.Select((objectToAssign, index) => new
                {
                    // Slots are 1 based
                    terminalSlotNumber = (short)(assignmentIndexOffset + index + 1),
                    objectToAssign
                }).ToDictionary(assignment =>
                    new TerminalSlot(terminal, assignment.terminalSlotNumber),
                    assignment => assignment.objectToAssign);

            // register the objects
            registry.Assign(assignments);
        }
    }
}
