/*
 * Exported as one shared ICommand, it owns a "Tempest" command level and fills it once its imports
 * are satisfied. It first adds one command from each imported ICommandGroup, then adds the
 * browsing allocations command and the service discovery sub-level, both created directly here.
 * AddToLevel nests the filled level under the parent level it is given.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ICommand))]
    internal sealed class PathInvokerGroup : InitComponentImporter<ICommandGroup>, ICommand
    {
        private readonly CmdLevel level = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");

        public CmdLevel CmdLevel
        {
            get
            {
                PriroraAssert.Assert(level != null);
                return level;
            }
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var command in Components)
            {
                level.AddCmd(command.CommandGroupCmd());
            }

            level.AddCmd(new BrowsedDeviceIndexAllocatorGroup().CommandGroupCmd());

            level.AddCmd(new ServiceDiscoveryCommandLevel().CmdLevel);
        }

        void ICommand.AddToLevel(CmdLevel level)
        {
            // The parameter shadows the field, so this.level is needed to add the owned level
            // rather than the parent to itself.
            level.AddCmd(this.level);
        }
    }


}
