/*
 * Builds one shared "Tempest" command level and fills it with commands once composition has
 * supplied the imported ITempestCommand parts. AddToLevel then nests this level inside a parent
 * level, and the Level property hands it out after asserting it exists.
 */
#region

using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

#endregion

namespace PRIRORA.TempestDante.Diagnostics
{
	[Export( typeof ( ICommand ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal sealed class TempestCommandLevel : InitComponentImporter<ITempestCommand>, ICommand
	{
		readonly CmdLevel cmdLevel = new CmdLevel( "Tempest", "Tempest-based Dante diagnostics." );

		public CmdLevel Level
		{
			get
			{
				PriroraAssert.Assert( cmdLevel != null );
				return cmdLevel;
			}
		}


		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();
			// The base handler runs first, then each imported command is added in the order
			// Components yields it, ahead of the two fixed entries.
			foreach ( var component in Components ) cmdLevel.AddCmd( component.GetCommand() );
			cmdLevel.AddCmd( new BrowsingAllocationsCommand().GetCommand() );
			cmdLevel.AddCmd( new ServiceDiscoveryCommandLevel().CmdLevel );
		}

		void ICommand.AddToLevel( CmdLevel level )
		{
			level.AddCmd( cmdLevel );
		}
	}
}
