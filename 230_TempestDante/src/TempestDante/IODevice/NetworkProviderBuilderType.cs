using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Aggregates diagnostic commands from IDeviceCommand into a single top level command.
    /// </summary>
    [Export]
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed internal class NetworkProviderBuilderType : InitComponentImporter<IDeviceCommand>, ICommand
    {
        /// <summary>
        /// Top level command holding the device diagnostics.
        /// </summary>
        private readonly CmdLevel rootLevel = new("IODevice", "Dante I/O Device diagnostics.");

        public CmdLevel SortMemoryAndClearCommand => rootLevel;

        /// <summary>
        /// The base handling runs first so that Components holds the imported commands before each
        /// one is added under the root level.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var diagnostic in Components)
            {
                rootLevel.AddCmd(diagnostic.BuildCmd());
            }
        }

        /// <summary>
        /// The whole device diagnostics tree is attached as a single sub-level.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel level) => level.AddCmd(rootLevel);
    }
}
