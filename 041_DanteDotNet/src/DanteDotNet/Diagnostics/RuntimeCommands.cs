/*
 * Exported as a diagnostic ICommand, this class builds a Runtime command level once at
 * construction, holding the profile, toggle-profiling and save-profiling commands. It then nests
 * that level under whatever level AddToLevel receives.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ICommand))]
    internal sealed class RuntimeCommands : PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private readonly CmdLevel runtimeLevel;

        public RuntimeCommands()
        {
            runtimeLevel = new CmdLevel("Runtime", "Runtime commands");
            runtimeLevel.AddCmd(new ProfileCommand().Cmd);
            runtimeLevel.AddCmd(new ToggleProfilingCommand().Cmd);
            runtimeLevel.AddCmd(new SaveProfilingCommand().Cmd);
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(runtimeLevel);
        }
    }
}
