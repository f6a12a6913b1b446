using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// MEF composable part that allows providing diagnostics and info commands for the Dante device mapping system.
    /// </summary>
    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ControlDictionarySymbolSite : InitComponentImporter<IDeviceCommand>, ICommand
    {
        /// <summary> The object's command level. </summary>
        private readonly CmdLevel commandLevel = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

        /// <summary> Initializes a new instance of the <see cref="TempestDante.IODevice.ControlDictionarySymbolSite"/> class. </summary>
        public ControlDictionarySymbolSite()
        {
        }

        /// <value> The level. </value>
        public CmdLevel SaveStoreAndSaveStream => commandLevel;

        /// <summary> Handles the imports satisfied needed by <see cref="InitComponentImporter{T}"/>. </summary>
        protected override void HandleImportsSatisfied()
        {
            // Base processing runs first so the imported commands are filled in before they are
            // added.
            base.HandleImportsSatisfied();
            foreach (IDeviceCommand deviceCommand in base.Components)
            {
                // Every imported device command is added under this one level, built once at
                // import time.
                commandLevel.AddCmd(deviceCommand.BuildCmd());
            }
        }

        /// <summary>
        /// Adds the object to the <paramref name="parentLevel"/> as parameter.
        /// </summary>
        /// <param name="parentLevel"> The object's parent level. </param>
        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            // Adds the whole level, with its commands, as a single entry under the parent.
            parentLevel.AddCmd(commandLevel);
        }
    }
}
