/*
 * Creates a "DSPIO" command level and adds it to the interpreter singleton once, in the static
 * constructor. After composition supplies the imported ICommand components, the Cmd of each one is
 * added beneath that level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DspIO.Diagnostics
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ConfigProvider : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private static readonly CmdLevel CmdLevel;

        static ConfigProvider()
        {
            CmdLevel = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");

            Singleton<Interp>.Instance.AddCmd(CmdLevel);
        }

        public ConfigProvider()
        {
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // Runs after the base has filled Components, so every exported command is present
            // here.
            foreach (ICommand cmd in Components)
                CmdLevel.AddCmd(cmd.Cmd);
        }
    }
}
