/*
 * Builds, on first request, the soft-key tree used to select screen pages, then caches it for
 * later reads. MenuSelectBranch checks the cached root under a lock and calls EnableToolbox only
 * while it is still null, so the tree is assembled once and each later read returns that same
 * instance. EnableToolbox hangs page items directly under the "Menu Select" root and nests a
 * "Setup" branch, which holds an "Options" sub-branch plus six setup pages. Each leaf pairs a
 * display label with a page identifier string and uses AssignerRegularity.NONE.
 */
using System.Runtime.CompilerServices;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal class DriveTypeGroupAttribute : PageInvokerGroupAttribute
	{
		/// <summary>
		/// Root of the cached tree; null until the first read of MenuSelectBranch builds it.
		/// </summary>
		private MenuListNode invokerHandler = null;

		/// <summary>
		/// Private lock object guarding both the null check and the build, so two threads reading
		/// MenuSelectBranch at once cannot each build a separate tree.
		/// </summary>
		private readonly object variablePosition = new object();
		public DriveTypeGroupAttribute() : base() { }


		#region Public Operations

		/// <summary>
		/// Tree of soft-keys for selecting screen pages. The top level of the tree is the "Menu Select".
		/// </summary>
		public MenuListNode MenuSelectBranch
		{
			get
			{
				lock (variablePosition)
				{
					if (this.invokerHandler == null)
					{
						this.EnableToolbox();
					}

					return this.invokerHandler;
				}
			}
		}

		#endregion

		#region Assembler

		/// <summary>
		/// Fills invokerHandler and is called only from MenuSelectBranch while the lock is held.
		/// The order of the AddChild calls sets the order of the soft keys at the root: Channel
		/// View, Setup, then Automation, Overview, Effects, Matrix and Screen Query.
		/// </summary>
		private void EnableToolbox()
		{
			this.invokerHandler = ExtractAction("Menu Select");

			this.invokerHandler.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.NONE)));

			// The Setup branch is attached to the root before it is filled, so it sits second at
			// the root, after Channel View.
			MenuListNode suppressGuessFail = ExtractAction("Setup");
			this.invokerHandler.AddChild(suppressGuessFail);

			MenuListNode referenceBranch = ExtractAction("Options");
			// Options is added to Setup ahead of the six Setup page items, so it appears first in
			// that branch, followed by Console Configuration through Presets.
			suppressGuessFail.AddChild(referenceBranch);

			referenceBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.NONE)));
			referenceBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.NONE)));
			referenceBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.NONE)));
			referenceBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.NONE)));
			referenceBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.NONE)));
			referenceBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Network", "ScreenPageSetupOptionsItem.Network", AssignerRegularity.NONE)));

			suppressGuessFail.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.NONE)));
			suppressGuessFail.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.NONE)));
			suppressGuessFail.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("I/O", "ScreenPageSetupItem.IO", AssignerRegularity.NONE)));
			suppressGuessFail.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("XY Routing", "ScreenPageSetupItem.MelleNor", AssignerRegularity.NONE)));
			suppressGuessFail.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.NONE)));
			suppressGuessFail.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.NONE)));

			this.invokerHandler.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", "ScreenPageRootItem.Automation", AssignerRegularity.NONE)));
			this.invokerHandler.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", "ScreenPageRootItem.Overview", AssignerRegularity.NONE)));
			this.invokerHandler.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Effects", "ScreenPageRootItem.Effects", AssignerRegularity.NONE)));
			this.invokerHandler.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.NONE)));
			this.invokerHandler.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Query", "ScreenPageRootItem.ScreenQuery", AssignerRegularity.NONE)));
		}

		#endregion
	}
}
