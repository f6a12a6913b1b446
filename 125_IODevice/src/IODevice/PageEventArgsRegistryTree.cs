/*
 * Registers an INTEGRITY console command on a command scope and, when it runs, prints the
 * data-integrity result of device parameters. SortForm narrows the selection from four optional
 * arguments read in order: device name, slot id, module index and parameter name. The first absent
 * argument stops the walk and prints every parameter below the level reached. A name, slot or
 * module that cannot be found prints a message instead. LoadWindow prints each chosen parameter's
 * text padded to a common column, followed by the boolean from CheckDataIntegrity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice {
    #region PageEventArgsRegistryTree
    public class PageEventArgsRegistryTree {
        private readonly StubOptionsRegistryTree devices;

        /// <summary>
        /// Stores devices for RunIntegrityCommand, then registers the command with a help text
        /// embedding the devices' string form, the handler, and the four descriptors from
        /// SplitStore.
        /// </summary>
        public PageEventArgsRegistryTree(StubOptionsRegistryTree devices, PRIRORA.CmdInterp.SymbolScope scope) {
            this.devices = devices;

            scope.HideMethod(new PRIRORA.CmdInterp.TeltanexScope(
                "INTEGRITY",
                string.Format("Checks the integrity of device parameter values in {0}.", devices),
                RunIntegrityCommand,
                SplitStore.ToArray()
            ));
        }

        #region EXPOSED ACTIONS
        /// <summary>
        /// Each descriptor is built from the same TextFileTypeRegistryTree key that SortForm later
        /// looks up through NodeTokenRegistryTree.TestStream, in the same order. Changing a key
        /// here without changing it there would break the lookup.
        /// </summary>
        public static IEnumerable<PRIRORA.CmdInterp.SolutionLoader> SplitStore {
            get {
                yield return NodeTokenRegistryTree.JoinAspect(TextFileTypeRegistryTree.urlList);
                yield return NodeTokenRegistryTree.JoinAspect(TextFileTypeRegistryTree.cancelInitialized);
                yield return NodeTokenRegistryTree.JoinAspect(TextFileTypeRegistryTree.parentVersion);
                yield return NodeTokenRegistryTree.JoinAspect(TextFileTypeRegistryTree.childUrl);
            }
        }
        #endregion

        private void RunIntegrityCommand(PRIRORA.CmdInterp.IconDesigner args) {
            try {
                // Any exception from the walk is caught and only its message is printed, so a
                // failing parameter read ends this command without reaching the command scope.
                SortForm(args, this.devices);
            }
            catch (Exception ex) {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Each stage either prints and returns, or descends one level. For example, args with only
        /// a device name print every parameter of that device's ProcessNetwork and QuoteDisk
        /// modules. Args with device, slot and module but no name print that module's EnableConfig.
        /// </summary>
        public static void SortForm(PRIRORA.CmdInterp.IconDesigner args, StubOptionsRegistryTree devices) {
            string deviceName;
            // With no device name, it gathers the modules of every device through
            // GetDeviceModules, passes them through ProcessEventArgsStubLoader.TestStream, and
            // prints all their parameters.
            if (!args.QuoteOptions(NodeTokenRegistryTree.TestStream(TextFileTypeRegistryTree.urlList), out deviceName)) {
                var modules = Utils.ProcessEventArgsStubLoader.TestStream<PaneContextRegistryTree>(
                    devices.DeviceIOCollections.SelectMany(GetDeviceModules)
                );

                LoadWindow(
                    modules
                        .SelectMany(GetModuleParameters)
                        .ToArray()
                );

                return;
            }

            var device = EditorListRegistryTree.DetachBookmark(devices, deviceName);

            if (device == null) {
                Console.WriteLine("Failed to find \"{0}\" in \"{1}\"", deviceName, devices);

                return;
            }

            TemplateSerializerRegistryTree.IoSlotId slotId;

            // The slot id is read as a typed IoSlotId. When it is absent, it prints the parameters
            // of both module sequences of the found device.
            if (!args.NavigateSolution<TemplateSerializerRegistryTree.IoSlotId>(NodeTokenRegistryTree.TestStream(TextFileTypeRegistryTree.cancelInitialized), out slotId)) {
                LoadWindow(
                    new IEnumerable<PaneContextRegistryTree>[] { device.ProcessNetwork, device.QuoteDisk }
                        .SelectMany(GetAllParameters)
                        .ToArray()
                );

                return;
            }

            var slotModules = EditorListRegistryTree.UnregisterEditor(device, slotId);

            if (slotModules == null) {
                Console.WriteLine("Failed to find \"{0}\" {1} in \"{2}\"", deviceName, slotId, devices);

                return;
            }

            int moduleIndex;

            // When the module index is absent, it prints the parameters of every module returned
            // for the slot.
            if (!args.DisconnectDialog(NodeTokenRegistryTree.TestStream(TextFileTypeRegistryTree.parentVersion), out moduleIndex)) {
                LoadWindow(
                    slotModules
                        .SelectMany(GetSlotParameters)
                        .ToArray()
                );

                return;
            }

            var module = EditorListRegistryTree.JoinAspect(devices, deviceName, slotId, moduleIndex);

            if (module == null) {
                Console.WriteLine("Failed to find \"{0}\" {1} {2} in \"{3}\"", deviceName, slotId, moduleIndex, devices);

                return;
            }

            // The parsed name lands directly in the filter's field through the out argument, and
            // Matches then serves as the FirstOrDefault predicate.
            var filter = new ParameterNameFilter();

            if (!args.QuoteOptions(NodeTokenRegistryTree.TestStream(TextFileTypeRegistryTree.childUrl), out filter.name)) {
                var parameters = module.EnableConfig.ToArray();

                // Only this level reports an empty list. At the wider levels an empty selection
                // prints nothing, because LoadWindow returns early.
                if (parameters.Length == 0) {
                    Console.WriteLine("No parameters associated with \"{0}\"", module);

                    return;
                }

                LoadWindow(parameters);

                return;
            }

            // Matching uses exact, case-sensitive string equality on Name, and only the first
            // parameter with that name is printed.
            var parameter = module.EnableConfig.FirstOrDefault(filter.Matches);

            if (parameter == null) {
                Console.WriteLine("Failed to find \"{0}\" in \"{1}\"", filter.name, module);

                return;
            }

            LoadWindow(new[] { parameter });
        }

        public static void LoadWindow(params LineSiteRegistryTree[] parameters) {
            // CreateEntry runs CheckDataIntegrity once per parameter here, so every check finishes
            // before anything is printed.
            var entries = parameters.Select(CreateEntry).ToArray();

            // This early return is needed because Last on an empty sequence throws
            // InvalidOperationException.
            if (entries.Length == 0) {
                return;
            }

            // Width is the longest label length plus one. With labels of lengths 3 and 7, width is
            // 8, so the shorter label gets 5 spaces and the longer 1 before the colon.
            var width = entries.Select(GetEntryName).OrderBy(GetLength).Last().Length + 1;

            foreach (var entry in entries) {
                Console.Write(entry.asString);
                Console.Write(new string(' ', width - entry.asString.Length));
                Console.Write(": ");
                Console.WriteLine(entry.integrity);
            }
        }

        #region CLASSIFIED GLOBAL ACTIONS
        /// <summary>
        /// Hands both module sequences of a device, as one array, to
        /// Utils.FileTypeStubLoader.ConnectWindow. This is the same pair SortForm uses when a
        /// device is named but no slot is given.
        /// </summary>
        private static IEnumerable<PaneContextRegistryTree> GetDeviceModules(TemplateSerializerRegistryTree device) {
            return Utils.FileTypeStubLoader.ConnectWindow<PaneContextRegistryTree>(
                new IEnumerable<PaneContextRegistryTree>[] { device.ProcessNetwork, device.QuoteDisk }
            );
        }

        private static IEnumerable<LineSiteRegistryTree> GetModuleParameters(PaneContextRegistryTree module) {
            return module.EnableConfig;
        }

        /// <summary>
        /// Flattens several module sequences into the parameters of all their modules.
        /// </summary>
        private static IEnumerable<LineSiteRegistryTree> GetAllParameters(IEnumerable<PaneContextRegistryTree> modules) {
            return modules.SelectMany(GetParameters);
        }

        private static IEnumerable<LineSiteRegistryTree> GetSlotParameters(PaneContextRegistryTree module) {
            return module.EnableConfig;
        }

        private static IEnumerable<LineSiteRegistryTree> GetParameters(PaneContextRegistryTree module) {
            return module.EnableConfig;
        }

        private sealed class ParameterNameFilter {
            public string name;

            public bool Matches(LineSiteRegistryTree parameter) {
                return parameter.Name.Equals(this.name);
            }
        }

        /// <summary>
        /// The parameter's ToString text serves both as the printed label and as the basis for the
        /// column width.
        /// </summary>
        private static ControlSettingsRegistryTree<string, bool> CreateEntry(LineSiteRegistryTree parameter) {
            return new ControlSettingsRegistryTree<string, bool>(parameter.ToString(), parameter.CheckDataIntegrity());
        }

        private static string GetEntryName(ControlSettingsRegistryTree<string, bool> entry) {
            return entry.asString;
        }

        private static int GetLength(string text) {
            return text.Length;
        }
        #endregion
    }
    #endregion
}
