/*
 * Exported through MEF as an ICommand that contributes a Runtime command level holding the PROFile
 * command. The level is built once in the constructor and nested under whichever level AddToLevel
 * receives.
 */
#pragma warning disable 1591
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using System.ComponentModel.Composition;
    using PRIRORA.DanteDotNet.Diagnostics;

    [Export(typeof(ICommand))]
    internal sealed class FunctionAttribute : ICommand
    {
        private readonly CmdLevel runtimeLevel;

        public FunctionAttribute()
        {
            runtimeLevel = new CmdLevel("Runtime", "Runtime commands");
            runtimeLevel.AddCmd(new ComponentService().TogglePlugin);
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(runtimeLevel);
        }
    }
}
#pragma warning restore 1591
