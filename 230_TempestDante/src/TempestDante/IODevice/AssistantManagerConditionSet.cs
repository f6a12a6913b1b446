/*
 * Gathers every exported device command into one shared "IODevice" command level, which AddToLevel
 * hangs under a caller's level; IncreaseToolbox exposes that same level so other components can
 * add to it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))][Export]
    internal sealed class AssistantManagerConditionSet : InitComponentImporter<PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand>, ICommand
    {
        private readonly CmdLevel rootLevel = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");
        public AssistantManagerConditionSet() {}
        public CmdLevel IncreaseToolbox => rootLevel;
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            // Runs after the base handler so Components is filled; each imported command builds a
            // fresh command object for the level.
            foreach (PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand command in Components)
                rootLevel.AddCmd(command.BuildCmd());
        }
        void ICommand.AddToLevel(CmdLevel level) => level.AddCmd(rootLevel);
    }
}
