using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.Diagnostics.ServiceDiscovery;

namespace PRIRORA.TempestDante.Diagnostics
{
	/// <summary>
	/// This is the ICommand provider for all Tempest-based Dante diagnostic commands.
	/// </summary>
	/// <remarks>
	/// All documentation strings are allowed to run off the right margin.
	/// </remarks>
	[Export(typeof(ICommand))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	internal sealed class TempestCommandProvider : ICommand
	{
		/// <summary>
		/// The Tempest command level.
		/// </summary>
		/// <remarks>
		/// <see cref="cmdLevel"/>.
		/// </remarks>
		public CmdLevel CmdLevel
		{
			get
			{
				// The field is readonly and initialized at construction, so this assert documents
				// an invariant rather than guarding a reachable path.
				PriroraAssert.Assert(this.cmdLevel != null);
				return this.cmdLevel;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <remarks>
		/// This class is used to create the command level and add the commands to it.
		/// </remarks>
		/// <param name="environmentCommand">
		/// Used to create the .ENV command.
		/// <see cref="EnvironmentCommand.GetCmd"/>.
		/// </param>
		[ImportingConstructor]
		private TempestCommandProvider(EnvironmentCommand environmentCommand)
		{
			// The field initializer has already created cmdLevel before this body runs, so the
			// commands can be added to it here.
			this.cmdLevel.AddCmd(environmentCommand.GetCmd());
			// The service discovery commands are nested as a sub-level under Tempest, not added as
			// direct commands.
			this.cmdLevel.AddCmd(new ServiceDiscoveryCommandLevel().CmdLevel);
		}

		/// <summary>
		/// ICommand interface method - Adds command to parent Level.
		/// </summary>
		/// <param name="parentLevel">
		/// <see cref="CmdLevel"/>.
		/// </param>
		void ICommand.AddToLevel (CmdLevel parentLevel)
		{
			// The same shared level instance is added to the parent, so every command added in the
			// constructor appears beneath it.
			parentLevel.AddCmd(this.cmdLevel);
		}

		/// <summary>
		/// Root of the Tempest command hierarchy.
		/// </summary>
		/// <remarks>
		/// This is the Level that this class creates and adds commands to and then
		/// vends as the level to be added to the main command hierarchy.
		/// </remarks>
		readonly CmdLevel cmdLevel = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");
	}
}
