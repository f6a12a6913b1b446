/*
 * MEF part exported both as itself and as IProvidesCmdLevel, exposing one ROUTER command scope.
 * The constructor registers that scope with the DriveSerializer singleton. Because the part is
 * shared, registration happens once, when MEF first creates it.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Exports a MEF instance of the <see cref="WindowTreeRegistryTree"/> class.
	/// </summary>
	[Export(typeof(IProvidesCmdLevel))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public sealed class WindowTreeRegistryTree : IProvidesCmdLevel
	{
		private readonly SymbolScope scope = new SymbolScope("ROUTER", "Routing engine commands");

		[ImportingConstructor]
		private WindowTreeRegistryTree()
		{
			Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(scope);
		}

		/// <summary>
		/// Returns the same scope instance that the constructor registered.
		/// </summary>
		public SymbolScope CmdLevel
		{
			get { return scope; }
		}
	}
}
