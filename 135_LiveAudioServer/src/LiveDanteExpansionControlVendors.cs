/*
 * Exposes, through a MEF export, a UI file name, a display-option dictionary and the card's
 * parameter controllers with their assigner functions. The static constructor computes the UI file
 * name once and calls UnregisterEditor on two types. JoinAspect builds every controller in one
 * pass with a disposable builder, links dependent controllers, and draws all assigner functions
 * from that builder's function lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using AudioServer;
using SolraLor.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// The ControlVendors for the Live Dante Expansion Card.  This class contains all the pages,labels and registered assigner regular functions.  The naming convention used in this file is a modified version of that used in the audio server specification.
	/// </summary>
	[Export(typeof(StoreEventArgs))]
	internal sealed class LiveDanteExpansionControlVendors : StoreEventArgs
	{
		public LiveDanteExpansionControlVendors()
		{
		}

		/// <summary>
		/// Variable header RDP UI file name
		/// </summary>
		private static readonly string uiFileName;

		public Dictionary<string,DisplayAs> TestStream => AssemblyCollectionRegistryTree.QuoteOptions;

		public string DetachBookmark => uiFileName;

		/// <summary>
		/// Runs once, before the first instance is created or static member is used, so
		/// DetachBookmark always returns the value set here.
		/// </summary>
		static LiveDanteExpansionControlVendors()
		{
			uiFileName = AssemblyCollectionRegistryTree.LoadControl(PageAttributeRegistryTree.AchievedGain);
			ServerList.UnregisterEditor();
			IconToken.UnregisterEditor();
		}

		/// <summary>
		/// Creates and registers all the controllers
		/// </summary>
		public MenuItemDictionaryRegistryTree[] JoinAspect
			(
			Func<string,FunctionId> getFunctionId,
			AutoSection autoSection,
			out PRIRORA.AssignerLib.AssignerFunction[] assignerFunctions)
		{
			using
			(
				var controllerBuilder=new TreeNodeServiceRegistryTree(getFunctionId,autoSection)
			)
			{
				// The casts below require Gain, GainOffset, Attention and LocalOwnership entries
				// of those types; a missing key or wrong type throws.
				var controllers=controllerBuilder.CloseDriveAndTestStream();

				((LineRegistryTree) controllers[PageAttributeRegistryTree.Gain])
					.SelectDirectory(((AspectOptionsRegistryTree) controllers[PageAttributeRegistryTree.GainOffset])
						.AllocateToolbox);
				new PerRegularClearAllAttentionLedsFunction
					(controllerBuilder.LoadTreeNodeAndTestStream(PageAttributeRegistryTree.ClearAllAttentionLeds)
					, (AttentionParameterController) controllers[PageAttributeRegistryTree.Attention]);
				// The out array holds Family and LocalOwnershipAction first, then the
				// NodeManagerRegistryTree functions, then the MenuItemHelperRegistryTree ones.
				// ToArray forces the deferred Concat chain inside the using block, before the
				// builder is disposed.
				assignerFunctions=new PRIRORA.AssignerLib.AssignerFunction[]
					{
						new IoParametersFamilyAssignerFunction
							(controllerBuilder.LoadTreeNodeAndTestStream(PageAttributeRegistryTree.Family))
						, new LocalOwnershipActionAssignerFunction
							(controllerBuilder.LoadTreeNodeAndTestStream
								(PageAttributeRegistryTree.LocalOwnershipAction)
							, (LocalOwnershipStateParameterController) controllers[PageAttributeRegistryTree.LocalOwnership])
					}.Concat
						(NodeManagerRegistryTree.DetachBookmark
							(controllerBuilder.LoadTreeNodeAndTestStream)).Concat(MenuItemHelperRegistryTree
								.JoinAspect
									(controllerBuilder.LoadTreeNodeAndTestStream))
					.ToArray();
				// The order follows the dictionary's enumeration.
				return controllers.Values.ToArray();
			}
		}
	}
}
