/*
 * Implements a console diagnostic that lists the source and destination routables assigned to
 * terminal slots. GetTerminals collects the endpoints of every connection held by the NetManager
 * singleton and narrows them by the optional host and terminal-number arguments. CmdCallback then
 * gathers each remaining terminal's assignments from the two registries and, when a slot argument
 * is given, keeps only that slot. It sorts each side by port and then slot and passes it to its
 * own printer. CmdCallback is protected, so only derived classes can wire it to a command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.RoutingEngine.Diagnostics
{
    /// <summary>
    /// Source and destination sides are handled the same way, each with its own registry and
    /// printer, and both type arguments must be reference types implementing IRoutable.
    /// </summary>
    public abstract class ShowTerminalSlotsAssignmentsCommandBase<TRoutableSource, TRoutableDest>
        where TRoutableSource : class, IRoutable
        where TRoutableDest : class, IRoutable
    {
        /// <summary>
        /// CmdCallback and GetTerminals look arguments up by these strings, so the command's
        /// argument definitions must use the same names.
        /// </summary>
        public const string HostArgumentName = "domainName";
        public const string TerminalNumberArgumentName = "terminalNumber";
        public const string TerminalSlotNumberArgumentName = "terminalSlot";

        private readonly TerminalSlotAssignmentRegistry<TRoutableSource> sourceAssignmentsRegistry;
        private readonly TerminalSlotAssignmentRegistry<TRoutableDest> destAssignmentsRegistry;
        private readonly TerminalSlotAssignmentsPrinter<TRoutableSource> sourceAssignmentsPrinter;
        private readonly TerminalSlotAssignmentsPrinter<TRoutableDest> destAssignmentsPrinter;

        protected ShowTerminalSlotsAssignmentsCommandBase(
            TerminalSlotAssignmentRegistry<TRoutableSource> sourceAssignmentsRegistry,
            TerminalSlotAssignmentRegistry<TRoutableDest> destAssignmentsRegistry)
        {
            this.sourceAssignmentsRegistry = sourceAssignmentsRegistry;
            this.destAssignmentsRegistry = destAssignmentsRegistry;
            // The printers are built here rather than passed in, so derived classes choose only
            // the registries.
            sourceAssignmentsPrinter = new TerminalSlotAssignmentsPrinter<TRoutableSource>();
            destAssignmentsPrinter = new TerminalSlotAssignmentsPrinter<TRoutableDest>();
        }

        /// <summary>
        /// Each access reads the singleton again, so a single GetTerminals call uses whatever
        /// instance is current at each read.
        /// </summary>
        private NetManager CurrentNetManager => NetManager.Instance;

        protected void CmdCallback(UserArgumentValues args)
        {
            // Null means GetTerminals has already printed an error, and empty means nothing
            // matched. Either case stops here without printing any assignment counts.
            Terminal[] terminals = GetTerminals(args);
            if (terminals == null || terminals.Length == 0)
            {
                Console.WriteLine("No terminals.");
                return;
            }

            // SelectMany flattens the per-terminal results, so a terminal with no assignments adds
            // nothing.
            var sourceAssignments = terminals
                .SelectMany(terminal => sourceAssignmentsRegistry.GetAssignmentsAtTerminal(terminal))
                .ToArray();

            var destAssignments = terminals
                .SelectMany(terminal => destAssignmentsRegistry.GetAssignmentsAtTerminal(terminal))
                .ToArray();

            // The slot filter runs after all terminals are gathered and only when the argument is
            // present and parses as a uint.
            if (args.GetUInt32ValueForArgument(TerminalSlotNumberArgumentName, out uint slotNumber))
            {
                sourceAssignments = sourceAssignments.Where(assignment => assignment.Key.Slot == slotNumber).ToArray();
                destAssignments = destAssignments.Where(assignment => assignment.Key.Slot == slotNumber).ToArray();
            }

            // The sort ignores the host, so terminals on different hosts with the same port
            // interleave. For example, (port 2, slot 5), (port 1, slot 7) and (port 1, slot 3)
            // print as (1,3), (1,7), (2,5).
            PrintSourceAssignments(sourceAssignments
                .OrderBy(assignment => assignment.Key.Terminal.Port)
                .ThenBy(assignment => assignment.Key.Slot)
                .ToArray());

            PrintDestAssignments(destAssignments
                .OrderBy(assignment => assignment.Key.Terminal.Port)
                .ThenBy(assignment => assignment.Key.Slot)
                .ToArray());
        }

        private void PrintSourceAssignments(KeyValuePair<TerminalSlot, TRoutableSource>[] assignments)
        {
            // An empty set gets a one-line message instead of a call to the printer.
            if (assignments.Length == 0)
            {
                Console.WriteLine("No source assignments.");
                return;
            }

            Console.WriteLine("Number of DSP source assignments: {0}", assignments.Length);
            sourceAssignmentsPrinter.Print(assignments);
        }

        private void PrintDestAssignments(KeyValuePair<TerminalSlot, TRoutableDest>[] assignments)
        {
            if (assignments.Length == 0)
            {
                Console.WriteLine("No dest assignments.");
                return;
            }

            Console.WriteLine("Number of DSP dest assignments: {0}", assignments.Length);
            destAssignmentsPrinter.Print(assignments);
        }

        private Terminal[] GetTerminals(UserArgumentValues args)
        {
            // Both ends of each connection are taken. Distinct uses Terminal's default equality,
            // so a terminal shared by several connections appears once only if that equality
            // treats its instances as equal.
            IEnumerable<Terminal> terminals = CurrentNetManager
                .Connections
                .AllConnections
                .SelectMany(connection => { return new[] { connection.TerminalA, connection.TerminalB }; }).Distinct();

            if (args.GetValueForArgument(HostArgumentName, out string domainNameStr))
            {
                Address hostAddress = CurrentNetManager.Domains.Resolve(domainNameStr);
                // A fully masked address is treated as a failed resolution of the given name.
                if (hostAddress.IsFullyMasked)
                {
                    Console.WriteLine("Error: no address could be recovered from \"{0}\".", domainNameStr);
                    return null;
                }

                // The name must resolve to a host address, because the filter below compares
                // HostID values.
                if (!hostAddress.IsHostID)
                {
                    Console.WriteLine(
                        "Error: address {0} (\"{1}\") does not represent a host domain.",
                        hostAddress,
                        domainNameStr);
                    return null;
                }

                // The query stays deferred until ToArray at the end, so the connections are
                // enumerated only once, after both filters are added.
                terminals = terminals.Where(terminal => { return terminal.HostID == hostAddress.HostID; });
            }

            // When both arguments are given, the port filter combines with the host filter, and a
            // terminal must match both.
            if (args.GetUInt32ValueForArgument(TerminalNumberArgumentName, out uint portNum))
            {
                terminals = terminals.Where(terminal => { return terminal.Port == portNum; });
            }

            return terminals.ToArray();
        }
    }
}
