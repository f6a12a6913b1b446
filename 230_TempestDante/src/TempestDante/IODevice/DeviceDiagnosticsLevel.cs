/*
 * Builds a single "IODevice" command level for Dante I/O device diagnostics. Once imports are
 * satisfied, the command built by each imported IDeviceCommand is added to it. When asked to join
 * a parent level, it adds this whole level as one child.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Collects instances of <see cref="IDeviceCommand"/> with which to make a diagnostics
    /// 'Dante I/O Device' <see cref="CmdLevel"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof (ICommand))]
    internal sealed class DeviceDiagnosticsLevel : InitComponentImporter<IDeviceCommand>, ICommand
    {
        private readonly CmdLevel level =
            new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

        public CmdLevel Level { get { return level; } }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // Components is read only after the base handler has run, so the imported commands are
            // available.
            foreach (var command in Components) {
                level.AddCmd(command.BuildCmd());
            }
        }

        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            parentLevel.AddCmd(level);
        }
    }
}
