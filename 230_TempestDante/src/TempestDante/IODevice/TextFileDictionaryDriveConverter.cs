/*
 * Shared MEF part that collects every imported IDeviceCommand into one "IODevice" command level
 * and adds that level to a parent level when asked.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))]
    sealed class TextFileDictionaryDriveConverter : InitComponentImporter<IDeviceCommand>, ICommand
    {
        private readonly CmdLevel level = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");
        public CmdLevel CommandLevel => level;

        /// <summary>
        /// Commands are added only after imports are satisfied, so Components is populated.
        /// BuildCmd is called once per component here.
        /// </summary>
        protected override void HandleImportsSatisfied() {
            base.HandleImportsSatisfied();

            foreach (var component in Components) { level.AddCmd(component.BuildCmd()); }
        }

        /// <summary>
        /// The whole level is added rather than the individual commands, so the device commands
        /// appear under IODevice in the parent.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel parentLevel) { parentLevel.AddCmd(level); }
    }
}
