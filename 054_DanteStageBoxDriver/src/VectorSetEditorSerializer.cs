/*
 * Builds the STAGEbox command level and adds each imported command to it once imports are
 * satisfied.
 */
using PRIRORA.CmdInterp;

using DanteStageBox.Driver;

using System.ComponentModel.Composition;

using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;

using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Root cmd level of the stage box commands.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class VectorSetEditorSerializer : InitComponentImporter<ICommand>, IDeviceCommand
    {
        /// <summary>
        /// Every BuildCmd call returns this same instance, so commands added later still appear in
        /// a level that was handed out earlier.
        /// </summary>
        private readonly CmdLevel cmdLevel = new CmdLevel("STAGEbox", "Corvale Network IO Stage Box commands.");
        /// <inheritdoc />
        public CmdBase BuildCmd() => this.cmdLevel;

        /// <inheritdoc />
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var component in base.Components)
            {
                // Each command adds its own Cmd, as the AUTOGAIN and SHOWdevices commands do in
                // their AddToLevel.
                component.AddToLevel(this.cmdLevel);
            }
        }
    }
}
