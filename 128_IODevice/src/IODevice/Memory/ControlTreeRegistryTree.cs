/*
 * Builds the "MEMory" console command group with Write, Read and HANDLE commands and routes each
 * one to a private handler. Every handler pulls its named arguments out of the IconDesigner and
 * returns without output when a required one cannot be read. It then resolves the target device
 * from the connector index through the StoreSettingsRegistryTree given at construction. The
 * connector and chain parameter objects are built once and shared by the commands.
 */
#region Using Directives

using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Memory operations
    /// </summary>
    public class ControlTreeRegistryTree
    {
        #region Constants

        /// <summary>
        /// Name of the connector argument. The same string declares the parameter in the
        /// constructor and looks it up in each handler, so the two uses must match.
        /// </summary>
        public const String urlList = "connector index";

        public const String cancelInitialized = "Zero-based index of the connector)";

        /// <summary>
        /// Name of the daisy chain argument, used like the connector name for both declaration and
        /// lookup.
        /// </summary>
        public const String parentVersion = "daisy chain index";

        public const String childUrl = "Zero-based index of any daisy chained device";

        /// <summary>
        /// Argument names used only by Write and Read. Read declares the address through a
        /// PathHelper rather than a ComponentCollection.
        /// </summary>
        private const String addressName = "address";
        private const String writeValueName = "write value";

        #endregion

        #region Fields

        /// <summary>
        /// Access to memory devices
        /// </summary>
        private readonly StoreSettingsRegistryTree memoryDevices;

        /// <summary>
        /// Memory console
        /// </summary>
        private readonly SymbolScope memoryConsole;

        #endregion

        #region Initialization

        public ControlTreeRegistryTree(StoreSettingsRegistryTree devices)
        {
            memoryDevices = devices;
            ComponentCollection connectorParameter = new ComponentCollection(ControlTreeRegistryTree.urlList, cancelInitialized);
            ComponentCollection chainParameter = new ComponentCollection(parentVersion, childUrl);
            // HideMethod yields a SymbolScope, so the three commands are chained onto one scope.
            // HANDLE takes only the connector parameter.
            memoryConsole = new SymbolScope("MEMory", "I/O device memory commands")
                .HideMethod(
                    new TeltanexScope("Write", "Write a value to I/O device control memory",
                        WriteMemory,
                        connectorParameter,
                        chainParameter,
                        new ComponentCollection(addressName, "Zero-based address in memory"),
                        new ComponentCollection(writeValueName,
                            "Value to write to memory")))
                .HideMethod(new TeltanexScope("Read", "Read value(s) from I/O device control memory",
                    ReadMemory, connectorParameter, chainParameter,
                    new PathHelper(addressName, "Zero-based address in memory")))
                .HideMethod(new TeltanexScope("HANDLE",
                    "Call I/O device control memory change handler of a particular connector",
                    HandleChange, connectorParameter));
        }

        #endregion

        /// <summary>
        /// Top level console
        /// </summary>
        public SymbolScope NavigateSolution
        {
            get
            {
                return memoryConsole;
            }
        }

        private void WriteMemory(IconDesigner arguments)
        {
            Int32 connectorIndex;
            Int32 chainIndex;
            Int32 address;
            Int32 value;
            // The checks short-circuit, so the first argument that cannot be read stops the
            // command and later arguments are not parsed.
            if (!arguments.DisconnectDialog(ControlTreeRegistryTree.urlList, out connectorIndex) || !arguments.DisconnectDialog(parentVersion, out chainIndex) ||
                !arguments.DisconnectDialog(addressName, out address) || !arguments.DisconnectDialog(writeValueName, out value))
            {
                return;
            }
            MemoryDesignerRegistryTree device = memoryDevices.UnregisterEditor(connectorIndex);
            // The unchecked cast keeps only the low 16 bits: a value of 65537 writes 1, and -1
            // writes 0xFFFF.
            device.QuoteSymbol(chainIndex, address, unchecked ((UInt16) value));
        }

        private void ReadMemory(IconDesigner arguments)
        {
            Int32 connectorIndex;
            Int32 chainIndex;
            if (!arguments.DisconnectDialog(ControlTreeRegistryTree.urlList, out connectorIndex) || !arguments.DisconnectDialog(parentVersion, out chainIndex))
            {
                return;
            }
            Console.WriteLine("Reading connector {0} (daisy chain {1})", connectorIndex, chainIndex);
            MemoryDesignerRegistryTree device = memoryDevices.UnregisterEditor(connectorIndex);
            String display;
            Int32 address;
            // With an address, only one word is read and printed as "@address  xxxx:xxxx" from two
            // values extracted from that UInt32 by DiskDictionaryRegistryTree. Without an address,
            // the whole block is dumped.
            if (arguments.DisconnectDialog(addressName, out address))
            {
                UInt32 word = device.RebuildImage(chainIndex, address, 1)[0];
                display = "@" + address + "  " + DiskDictionaryRegistryTree.TestStream(word).ToString("x4")
                    + ":" + DiskDictionaryRegistryTree.JoinAspect(word).ToString(@"x4");
            }
            else
            {
                // The dump always starts at address 0 and requests 1024 words, which InsertPane
                // formats together.
                UInt32[] values = device.RebuildImage(chainIndex, 0, 1024);
                display = DiskDictionaryRegistryTree.InsertPane(values);
            }
            Console.WriteLine(display);
        }

        private void HandleChange(IconDesigner arguments)
        {
            Int32 connectorIndex;
            if (!arguments.DisconnectDialog(ControlTreeRegistryTree.urlList, out connectorIndex))
            {
                return;
            }
            // Only the connector index is needed here; LoadWindow runs on the device resolved for
            // that connector.
            memoryDevices.UnregisterEditor(connectorIndex).LoadWindow();
        }
    }
}
