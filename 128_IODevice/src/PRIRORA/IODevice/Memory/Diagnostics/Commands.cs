/*
 * Builds a "MEMory" command level whose three commands act on the memory controller of one
 * connector: write one word, read one word or a 1024-word dump, and run the controller's change
 * handler. Each handler reads its integer arguments by name and returns silently at the first one
 * that fails to parse. It then looks up the controller through the injected IHasMemoryControllers.
 * The names used to build the arguments are the same keys used to read their values back.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice.Memory.Diagnostics
{
    public class Commands
    {
        #region --- no docs ---
        /// <summary>
        /// These names are also the keys the handlers pass to GetInt32ValueForArgument, so renaming
        /// one changes both the help text and the lookup.
        /// </summary>
        public const string ConnectorArgumentName = "connector index";
        public const string ConnectorArgumentHelp = "Zero-based index of the connector)";
        public const string DaisyChainArgumentName = "daisy chain index";
        public const string DaisyChainArgumentHelp = "Zero-based index of any daisy chained device";
        const string AddressArgumentName = "address";
        const string WriteValueArgumentName = "write value";
        #endregion

        readonly IHasMemoryControllers _memoryControllers;
        readonly CmdLevel _cmdLevel;

        public Commands(IHasMemoryControllers memoryControllers)
        {
            _memoryControllers = memoryControllers;

            // The same connector and daisy chain argument objects are shared by the Write and Read
            // commands, and the connector one also by HANDLE.
            MandatoryArgument connectorArg = new MandatoryArgument(
                ConnectorArgumentName,
                ConnectorArgumentHelp);

            MandatoryArgument deviceArg = new MandatoryArgument(
                DaisyChainArgumentName,
                DaisyChainArgumentHelp);

            _cmdLevel = new CmdLevel("MEMory", "I/O device memory commands")
                .AddCmd(new Cmd(
                    "Write",
                    "Write a value to I/O device control memory",
                    WriteMemory,
                    connectorArg,
                    deviceArg,
                    new MandatoryArgument(
                        AddressArgumentName,
                        "Zero-based address in memory"),
                    new MandatoryArgument(
                        WriteValueArgumentName,
                        "Value to write to memory")))
                .AddCmd(new Cmd(
                    "Read",
                    "Read value(s) from I/O device control memory",
                    ReadMemory,
                    connectorArg,
                    deviceArg,
                    new OptionalArgument(
                        AddressArgumentName,
                        "Zero-based address in memory")))
                .AddCmd(new Cmd(
                    "HANDLE",
                    "Call I/O device control memory change handler of a particular connector",
                    HandleMemoryChange,
                    connectorArg));
        }

        /// <summary>
        /// Exposes the built level so the command interpreter can register it.
        /// </summary>
        public CmdLevel CmdLevel
        {
            get { return _cmdLevel; }
        }

        private void WriteMemory(UserArgumentValues args)
        {
            int connectorIndex;
            int deviceIndex;
            int address;
            int value;

            // All four values must parse before any memory is touched; a failure returns without
            // any message from this method.
            if (args.GetInt32ValueForArgument(ConnectorArgumentName, out connectorIndex) == false) return;
            if (args.GetInt32ValueForArgument(DaisyChainArgumentName, out deviceIndex) == false) return;
            if (args.GetInt32ValueForArgument(AddressArgumentName, out address) == false) return;
            if (args.GetInt32ValueForArgument(WriteValueArgumentName, out value) == false) return;

            MemoryController ctrl = _memoryControllers.GetIOMemoryController(connectorIndex);

            // The cast keeps only the low 16 bits of the value, so 65537 writes 1 and -1 writes
            // 65535.
            ctrl.SetMemory(deviceIndex, address, new ushort[] { (ushort) value});

        }

        private void ReadMemory(UserArgumentValues args)
        {
            int connectorIndex;
            int deviceIndex;
            if (args.GetInt32ValueForArgument(ConnectorArgumentName, out connectorIndex) == false) return;
            if (args.GetInt32ValueForArgument(DaisyChainArgumentName, out deviceIndex) == false) return;

            Console.WriteLine(
                "Reading connector {0} (daisy chain {1})",
                connectorIndex,
                deviceIndex);

            MemoryController ctrl = _memoryControllers.GetIOMemoryController(connectorIndex);
            int address;

            string text;

            // When no address value is obtained, the method dumps the block instead of reporting
            // an error.
            if (args.GetInt32ValueForArgument(AddressArgumentName, out address))
            {
                uint memWord = ctrl.GetMemory(deviceIndex, address, 1)[0];
                // For address 16 this prints "@16", two spaces, then the header id and the word,
                // each as four lowercase hex digits, joined by a colon.
                text = "@" + address + "  " + memWord.GetHeaderId().ToString("x4") + ":" + memWord.GetWord().ToString("x4");
            }
            else
            {
                // Reads 1024 words starting at address 0 of the selected daisy chained device.
                text =
                    ctrl
                    .GetMemory(deviceIndex, 0, 1024)
                    .ToMemoryFormattedString();
            }
            Console.WriteLine(text);
        }

        private void HandleMemoryChange(UserArgumentValues args)
        {
            int connectorIndex;
            if (args.GetInt32ValueForArgument(ConnectorArgumentName, out connectorIndex) == false) return;

            // Only the connector index is needed because the change handler is per controller, not
            // per daisy chained device.
            MemoryController ctrl = _memoryControllers.GetIOMemoryController(connectorIndex);

            ctrl.RefreshListener();
        }
    }

}
