/*
 * When this bootstrap component is composed, it registers a DSPIO command level with the singleton
 * interpreter. It then adds the TERMSLOT, ROUTables and router commands under that level, sharing
 * the DspIoRegistry instance and the imported router.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DspIO
{
	/// Handles registration of command trees.
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class PathTreeGroupAttribute : ServerBootstrapComponent
	{
		/// <summary>
		/// Composition calls this private constructor and supplies the router.
		/// </summary>
		[ImportingConstructor]
		private PathTreeGroupAttribute(DspSignalRouter router)
		{
			var level = new CmdLevel("DSPIO", "Commands relating to types in the DspIO namespace.");
			Singleton<Interp>.Instance.AddCmd(level);

			var registry = DspIoRegistry.Instance;

			var terminalSlots = new ControlManagerGroupAttribute();
			level.AddCmd(terminalSlots.DisableGroup);

			var routables = new FunctionLoaderGroupAttribute(registry);
			level.AddCmd(routables.OrderDialog);

			var routerCommands = new ViewDesignerGroupAttribute(registry, router);
			level.AddCmd(routerCommands.OrderDialog);
		}
	}
}
