/*
 * Builds the shared Tempest command level and nests it under a parent diagnostics level. Once MEF
 * satisfies the imports, each imported ITempestCommand adds its command. Then the
 * browsing-allocations command and the service discovery sub-level are added directly. AddToLevel
 * attaches this level under whichever level the caller passes in.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.Diagnostics
{
    /// <summary>
    /// With the Shared creation policy, a container holds one instance of this class and so one
    /// Tempest command level.
    /// </summary>
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TempestCommandLevel : InitComponentImporter<ITempestCommand>, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private readonly CmdLevel commandLevel = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");

        public CmdLevel CmdLevel
        {
            get
            {
                PriroraAssert.Assert(commandLevel != null);
                return commandLevel;
            }
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var command in Components)
            {
                commandLevel.AddCmd(command.CreateCmd());
            }

            // These two are constructed here rather than imported, so they are added whatever
            // composition supplies.
            commandLevel.AddCmd(new BrowsingAllocationsCommand().CreateCmd());
            commandLevel.AddCmd(new ServiceDiscoveryCommandLevel().CmdLevel);
        }

        /// <summary>
        /// Adds this same level object, with whatever commands it holds, as a child of the given
        /// level.
        /// </summary>
        void PRIRORA.DanteDotNet.Diagnostics.ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(commandLevel);
        }
    }
}
