/*
 * Builds the LiveDanteExpansion command level. The base InitComponentImporter gathers the imported
 * ICommand components. Once MEF has satisfied the imports, each component's Cmd is added to the
 * level, and BuildCmd hands out that same level instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IDeviceCommand ) )]
    sealed class LiveDanteExpansionDeviceCommand : InitComponentImporter<ICommand> , IDeviceCommand
    {
        readonly CmdLevel commandLevel = new CmdLevel( nameof( LiveDanteExpansion ) , "PRIRORA Live Dante Expansion commands." );

        public CmdBase BuildCmd() { return this.commandLevel; }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var component in this.Components) this.commandLevel.AddCmd( component.Cmd );
        }
    }
}
