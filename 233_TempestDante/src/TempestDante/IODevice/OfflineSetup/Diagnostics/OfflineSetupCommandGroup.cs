/*
 * Collects the offline setup commands into one OfflineSetup command scope and exposes that scope
 * as a device command. When MEF reports its imports satisfied, the override first runs the base
 * handling. It then adds to the scope the command built by each item of JoinAndTestStream.
 */
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDeviceCommand))]
    internal sealed class OfflineSetupCommandGroup :
        NodeStreamStubLoader<IOfflineSetupCommand>,
        IDeviceCommand
    {
        private readonly SymbolScope commandGroup =
            new SymbolScope(
                "OfflineSetup",
                "Dante I/O Device offline setup diagnostics.");

        public OfflineSetupCommandGroup()
        {
            
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var command in JoinAndTestStream)
            {
                commandGroup.
                    HideMethod(command.BuildCmd());
            }
        }

        public SymbolScope CommandGroup
        {
            get
            {
                return commandGroup;
            }
        }

        /// <summary>
        /// Returns the same scope instance on every call, the one that HandleImportsSatisfied
        /// filled.
        /// </summary>
        public ToolbarStream BuildCmd()
        {
            return commandGroup;
        }
    }

}
