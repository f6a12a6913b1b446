/*
 * Registers an INTEGRITY console command for one device and, when the command runs, prints each
 * selected device parameter's text next to its integrity flag. Command arguments narrow the
 * selection step by step. With no module name, every parameter of every group is listed. A module
 * alone lists both of its table sets, and a module with a slot lists that slot's tables. Adding a
 * bay lists one table, and adding a parameter name lists only that parameter. Any lookup that
 * finds nothing prints a message and stops. The static selector fields cache delegates shared by
 * all instances.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace PRIRORA.IODevice
{
    public class BuilderInfo
    {
        /// <summary>
        /// Each selector field is filled from its method on first use and reused afterwards, so
        /// later commands pass the same delegate instance to LINQ.
        /// </summary>
        private static Func<GroupProvider, System.Collections.Generic.IEnumerable<FileTable>> _groupTablesSelector;

        private static Func<FileTable, System.Collections.Generic.IEnumerable<DeploymentManager>> _tableParametersSelector;

        private static 
            Func<System.Collections.Generic.IEnumerable<FileTable>, 
            System.Collections.Generic.IEnumerable<DeploymentManager>> _tablesParametersSelector;

        private static Func<FileTable, System.Collections.Generic.IEnumerable<DeploymentManager>> _slotTableParametersSelector;

        private static Func<FileTable, System.Collections.Generic.IEnumerable<DeploymentManager>> _nestedTableParametersSelector;

        private static Func<DeploymentManager, DiskContext<String, bool>> _integritySelector;

        private static Func<DiskContext<String, bool>, String> _nameSelector;

        private static Func<String, Int32> _lengthSelector;
        #region Constructors

        /// <summary>
        /// The command carries the four arguments from AttachContext and runs CloseConfig against
        /// the device kept in _device. Each instance adds one command to the AddinType it is given.
        /// </summary>
        public BuilderInfo(TextFileDesigner childHandler, AddinType sessionPosition)
        {
            _device = childHandler;

            Symbol symbol = new Symbol(
                verb: "INTEGRITY",
                description: String.Format("Checks the integrity of device parameter values in {0}.", childHandler),
                onCommand: CloseConfig,
                parameters: AttachContext.ToArray());

            sessionPosition.ToggleConnection(command: symbol);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Yields four argument descriptors in the order module, slot, bay, parameter name,
        /// matching the keys DisableNode reads. Because this is an iterator, the sequence is
        /// rebuilt on every enumeration.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<RegistryProvider> AttachContext
        {
            get
            {
                yield return ConfigTable.SearchServer(TreeNodeService.childHandler);
                yield return ConfigTable.SearchServer(TreeNodeService.sessionPosition);
                yield return ConfigTable.SearchServer(TreeNodeService.idInstance);
                yield return ConfigTable.SearchServer(TreeNodeService.userDataAvailable);
            }
        }
        #endregion


        #region Parameter updates

        /// <summary>
        /// Any exception from a lookup or from printing is caught and only its message is written,
        /// so a failing command does not propagate to the caller.
        /// </summary>
        private void CloseConfig(StreamStream command)
        {
            try
            {
                DisableNode(
                    childHandler: command, 
                    sessionPosition: _device);
            }
            catch (Exception error)
            {
                Console.WriteLine(
                    format: "Encountered an error getting/setting device parameter values: {0}",
                    arg0: error.Message);
            }
        }

        public static void DisableNode(StreamStream childHandler, TextFileDesigner sessionPosition) {
            GroupProvider module;
            GroupProvider.IoSlotId ioSlot;
            FileTable[] tables;
            Int32 bay;
            FileTable table;
            DeploymentManager[] parameters;
            DeploymentManager parameter;
            
            String parameterName;
            String moduleName;

            // When no module name is given, the whole device is listed: each group's two table
            // sets are joined, flattened into tables, and every table's parameters are printed
            // together.
            if (!childHandler.DisconnectServer(ConfigTable.RebuildNode(TreeNodeService.childHandler),
                out moduleName))
            {
                if (_groupTablesSelector == null) { _groupTablesSelector = GetGroupTables; }
                if (_tableParametersSelector == null) { _tableParametersSelector = GetTableParameters; }

                ChangeMethod(
                    childHandler:
                    PaneTokenPaneSite.RebuildNode(
                        sessionPosition.UnregisterTextFile
                            .SelectMany(
                                selector: _groupTablesSelector))
                        .SelectMany(
                            selector: _tableParametersSelector)
                        .ToArray());

                return;
            }

            module = TreeNodeStack.DetachMenu(
                @this: sessionPosition,
                moduleName: moduleName);

            // An unknown module name ends the command after a message, and nothing is printed for
            // the device.
            if (module == null)
            {
                Console.WriteLine(
                    format: "Failed to find \"{0}\" in \"{1}\"",
                    arg0: moduleName,
                    arg1: sessionPosition);

                return;
            }

            // Without a slot argument, both of the module's table sets are flattened and all of
            // their parameters are printed.
            if (!childHandler.AttachContext(
                id: ConfigTable.RebuildNode(TreeNodeService.sessionPosition),
                parameter: out ioSlot))
            {
                if (_tablesParametersSelector == null) { _tablesParametersSelector = GetTablesParameters; }

                ChangeMethod(
                    childHandler:
                        new System.Collections.Generic.IEnumerable<FileTable>[]
                        {
                            module.IncreasePane,
                            module.DisconnectBookmark,
                        }
                            .SelectMany(
                                selector: _tablesParametersSelector)
                            .ToArray());

                return;
            }

            tables = TreeNodeStack.SearchServer(
                @this: module,
                ioSlot: ioSlot);

            if (tables == null)
            {
                Console.WriteLine(
                    format: "Failed to find \"{0}\" {1} in \"{2}\"",
                    arg0: moduleName,
                    arg1: ioSlot,
                    arg2: sessionPosition);

                return;
            }

             // Without a bay argument, every table found for the slot contributes its parameters.
             if (!childHandler.DisableNode(
                id: ConfigTable.RebuildNode(TreeNodeService.idInstance),
                parameter: out bay))
            {
                if (_slotTableParametersSelector == null) { _slotTableParametersSelector = GetSlotTableParameters; }
                ChangeMethod(
                    childHandler:
                        tables
                            .SelectMany(
                                selector: _slotTableParametersSelector)
                            .ToArray());

                return;
            }

            // The table is resolved from the device again by module name, slot and bay, not picked
            // from the tables found above.
            table = TreeNodeStack.OrderDisk(
                @this: sessionPosition,
                moduleName: moduleName,
                ioSlot: ioSlot,
                bay: bay);

            if (table == null)
            {
                Console.WriteLine(
                    "Failed to find \"{0}\" {1} {2} in \"{3}\"",
                    moduleName,
                    ioSlot,
                    bay,
                    sessionPosition);

                return;
            }

            // With no parameter name, all of the table's parameters are printed. An empty table
            // gets an explicit message, because ChangeMethod prints nothing for an empty list.
            if (!childHandler.DisconnectServer(id: ConfigTable.RebuildNode(TreeNodeService.userDataAvailable),
                result: out parameterName))
            {
                parameters = table.ClearCondition
                    .ToArray();

                if (parameters.Length == 0)
                {
                    Console.WriteLine(
                        format: "No parameters associated with \"{0}\"",
                        arg0: table);

                    return;
                }

                ChangeMethod(
                    childHandler: parameters);
                return;
            }

            // The match uses String.Equals, so it is exact and case-sensitive. If names repeat,
            // the first match wins.
            parameter = table.ClearCondition
                .FirstOrDefault(
                    predicate: p => p.Name.Equals(parameterName));

            if (parameter == null)
            {
                Console.WriteLine(
                    format: "Failed to find \"{0}\" in \"{1}\"",
                    arg0: parameterName,
                    arg1: table);

                return;
            }

            ChangeMethod(
                childHandler:
                    parameter);
        }

        #endregion

        #region String conversion

        /// <summary>
        /// Prints one line per parameter: its ToString text, padding, ": " and the bool returned by
        /// SearchView.
        /// </summary>
        public static void ChangeMethod(params DeploymentManager[] childHandler)
        {
            DeploymentManager[] parameters = childHandler;

            if (_integritySelector == null) { _integritySelector = GetIntegrity; }
            DiskContext<String, bool>[] entries = parameters
                .Select(
                    selector: _integritySelector)
                    .ToArray();

            // An empty list prints nothing and returns before Last(), which would throw on an
            // empty sequence.
            if (entries.Length == 0)
            {
                return;
            }

            if (_nameSelector == null) { _nameSelector = GetName; }
            if (_lengthSelector == null) { _lengthSelector = GetLength; }

            // Width is the longest text length plus one. For "Gain" and "Offset" the width is 7,
            // so "Gain" gets 3 spaces and "Offset" 1, lining the colons up in one column.
            int width = entries
                .Select(selector: _nameSelector)
                .OrderBy(keySelector: _lengthSelector).Last().Length + 1;

            foreach (DiskContext<String, bool> entry in entries)
            {
                Console.Write(value: entry.asString);
                Console.Write(
                    value: new String(' ',
                    count: width - entry.asString.Length));
                Console.Write(value: ": ");
                Console.WriteLine(value: entry.integrity);
            }
        }


        /// <summary>
        /// Joins a group's two table sets into one sequence through LoadMenuItem, for the
        /// whole-device listing.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<FileTable> GetGroupTables(GroupProvider group)
        {
            return ActivatorLayoutPaneSite.LoadMenuItem(
                new System.Collections.Generic.IEnumerable<FileTable>[]
                   {
                       group.IncreasePane,
                       group.DisconnectBookmark,
                   });
        }

        private static System.Collections.Generic.IEnumerable<DeploymentManager> GetTableParameters(FileTable table)
        {
            return table.ClearCondition;
        }

        /// <summary>
        /// Flattens one table set into its tables' parameters. It is applied to each set when a
        /// module is named without a slot.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<DeploymentManager> GetTablesParameters(System.Collections.Generic.IEnumerable<FileTable> tables)
        {
            if (_nestedTableParametersSelector == null) { _nestedTableParametersSelector = GetNestedTableParameters; }

            return tables
                .SelectMany(
                    selector: _nestedTableParametersSelector);
                }
                
        private static System.Collections.Generic.IEnumerable<DeploymentManager> GetSlotTableParameters(FileTable table)
        {
            return table.ClearCondition;
        }

        private static System.Collections.Generic.IEnumerable<DeploymentManager> GetNestedTableParameters(FileTable table)
        {
            return table.ClearCondition;
        }
        /// <summary>
        /// Pairs each parameter's display text with its SearchView result. SearchView is called
        /// once per parameter here.
        /// </summary>
        private static DiskContext<String, bool> GetIntegrity(DeploymentManager parameter)
        {
            return new DiskContext<string, bool>(
                parameter.ToString(), 
                parameter.SearchView());
        }

        private static String GetName(DiskContext<String, bool> entry)
        {
            return entry.asString;
        }

        private static Int32 GetLength(String name)
        {
            return name.Length;
        }
        

        #endregion

        #region Fields

        private readonly TextFileDesigner _device;

        #endregion
    }
}
