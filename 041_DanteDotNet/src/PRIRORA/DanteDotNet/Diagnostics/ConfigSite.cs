/*
 * Registers a "DANTE" command level with the Interp singleton as soon as it is constructed. Once
 * MEF has satisfied its imports, it hands that level to each imported ICommand, so every command
 * adds itself under DANTE.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
    {
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ConfigSite : InitComponentImporter<ICommand>, IServerBootstrapComponent
        {
      private readonly CmdLevel danteLevel=new CmdLevel(
        "DANTE",
        "Dante diagnostics.");
      [ImportingConstructor]
        public ConfigSite()
            {
          TraceConstruction();
            Singleton<Interp>.Instance.AddCmd(danteLevel);
            }
        protected override void HandleImportsSatisfied()
            {
            base.HandleImportsSatisfied();
            // Commands can only attach after the imports are satisfied, which is after the
            // constructor has already added the level to the interpreter.
            foreach(ICommand currentCommand in Components)
                {
              currentCommand.AddToLevel(danteLevel);
                }
            }

      public void TraceConstruction()
        {
        this.TraceConstructionExtension();
        }
      }
    }
