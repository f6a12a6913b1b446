/*
 * Builds the top-level IODevice diagnostics level, fills it with one command from each imported
 * IDeviceCommand once imports are satisfied, and attaches it to a parent level on request. The
 * same level instance is exposed through SplitDomainAndClonePane so per-device levels can be added
 * and removed under it.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Exports <see cref="CmdLevel"/> peering into the operations of Dante IO devices.
    /// </summary>
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class SymbolFactoryActivityService : InitComponentImporter<IDeviceCommand>, ICommand
    {
        private readonly CmdLevel level = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

        public SymbolFactoryActivityService()
        {
        }

        public CmdLevel SplitDomainAndClonePane
        {
            get { return level; }
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (IDeviceCommand command in base.Components)
            {
                level.AddCmd(command.BuildCmd());
            }
        }

        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            parentLevel.AddCmd(level);
        }
    }
}
