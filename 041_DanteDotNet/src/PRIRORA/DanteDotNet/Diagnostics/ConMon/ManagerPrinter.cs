/*
 * Builds one string and writes it to the console in a single call. It starts with a header giving
 * the manager's version and maximum network count. When both interface lists are available, a
 * table of available interfaces and a table of configured ones follow. The usage column in both
 * tables comes from an interface's position in the configured list, so the first configured
 * interface shows as primary and the second as secondary.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Network;

using SolteRen;
using SolteRen.ConMon;

using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    /// <summary>
    ///     Provides convenient formatted console printing of ConMonManagerClient information.
    /// </summary>
    public static class ManagerPrinter
    {
        public static void
        PrintManager(ConMonManagerClient managerClient)
        {
            StringBuilder outputString = new StringBuilder("Dante ConMon Manager (CMM) ")
                                         .Append(managerClient.ManagerVersion)
                                         .Append(" (max networks: ")
                                         .Append(managerClient.MaxDanteNetworks)
                                         .Append(")")
                                         .AppendLine();

            // Each list is read once into a local, so both tables and the usage lookups work from
            // the same list references.
            List<ManagerInterface> availableInterfaces = managerClient.AvailableInterfaces;

            List<ManagerInterface> configuredInterfaces = managerClient.ConfiguredInterfaces;

            // If either list is null, both tables are left out and only the header is printed.
            if (availableInterfaces != null &&
                configuredInterfaces != null)
            {
                outputString
                    .AppendLine("Available network interfaces:")
                    .Append(new Tabulator<ManagerInterface>(
                                new ColumnDefinition<ManagerInterface>(
                                    "interface name", 
                                    @interface => @interface.Name),
                                new ColumnDefinition<ManagerInterface>(
                                    "index", 
                                    @interface => @interface.Index),
                                new ColumnDefinition<ManagerInterface>(
                                    "usage", 
                                    GetAvailableUsage))
                                .Tabulate(availableInterfaces));

                outputString
                    .AppendLine("Configured network interfaces:")
                    .Append(new Tabulator<ManagerInterface>(
                                new ColumnDefinition<ManagerInterface>(
                                    "usage", 
                                    GetConfiguredUsage),
                                new ColumnDefinition<ManagerInterface>(
                                    "interface name", 
                                    @interface => @interface.Name),
                                new ColumnDefinition<ManagerInterface>(
                                    "index", 
                                    @interface => @interface.Index))
                                .Tabulate(configuredInterfaces));
            }

            Console.WriteLine(outputString);

            // These local functions capture configuredInterfaces. They are used only by the
            // Tabulate calls inside the non-null branch, so the list is not null when they run.
            object GetAvailableUsage(ManagerInterface _interface)
            {
                // IndexOf finds the first configured entry that equals this interface. Position 0
                // maps to Primary and 1 to Secondary; a later position, or -1 for an interface
                // that is not configured, gives null.
                switch (configuredInterfaces.IndexOf(_interface))
                {
                    case 0:     return NetworkId.Primary;
                    case 1:     return NetworkId.Secondary;
                    default:    return null;
                }
            }

            object GetConfiguredUsage(ManagerInterface _interface)
            {
                // This is the same mapping as for the available table, applied to configured rows:
                // row 0 shows Primary, row 1 Secondary, and rows from index 2 on get null.
                switch (configuredInterfaces.IndexOf(_interface))
                {
                    case 0:     return NetworkId.Primary;
                    case 1:     return NetworkId.Secondary;
                    default:    return null;
                }
            }
        }
    }
}
