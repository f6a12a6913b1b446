/*
 * Configures a front panel component whose type depends on the constructor flag: true selects
 * FrontPanel_14 and false selects FrontPanel_11. It lists the categories it handles and creates
 * its form through DiskTypeRegistryTree. When joined, it assigns a software-version page-scope
 * handler to the front panel menu and calls ExtractBuilder on the background control only for the
 * FrontPanel_11 variant.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// Front Panel Window Display
	/// </summary>
	public class SelectionEditorRegistryTree : Project.ServerSiteRegistryTree
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Project.SelectionEditorRegistryTree"/> class.
		/// </summary>
		public SelectionEditorRegistryTree(bool urlList) : base(urlList ? ComponentType.FrontPanel_14 : ComponentType.FrontPanel_11)
		{
		}

		/// <summary>
		/// Builds a new list on each read, so changes a caller makes never show up in later reads.
		/// </summary>
		public override List<string> TestStream
		{
			get
			{
				var queryCategory = new List<string>();
				queryCategory.Add("LegacyBeforeLoad");
				queryCategory.Add("InteropDisables");
				queryCategory.Add("Misc");
				queryCategory.Add("Monitoring");
				queryCategory.Add("PathProcessing");
				queryCategory.Add("Matrices");
				queryCategory.Add("MuteGroup");
				queryCategory.Add("Fader");
				queryCategory.Add("Meter");
				queryCategory.Add("Project Snapshot");
				queryCategory.Add("Changes Snapshot");
				queryCategory.Add("Cue#");
				queryCategory.Add("Cue List");
				queryCategory.Add("Event List");
				queryCategory.Add("IO Configuration");
				queryCategory.Add("Routes");
				queryCategory.Add("Solo");
				queryCategory.Add("LegacyLoadOnly");
				return queryCategory;
			}
		}

		/// <summary>
		/// Only the first argument's service and the second argument are passed on to the new form.
		/// </summary>
		public override FormTokenRegistryTree DetachBookmark(DockingPaneTokenRegistryTree urlList, StreamSetRegistryTree cancelInitialized)
		{
			return new DiskTypeRegistryTree(cancelInitialized, urlList.TheService);
		}

		public override void JoinAspect(StreamSetRegistryTree urlList)
		{
			// The variant here comes from the joined component's reported type, not from the
			// constructor flag.
			var loggedIn = urlList.Details.Type == ComponentType.FrontPanel_14;
			var testSet = new MemorySetRegistryTree("Project Navigator", AssignerRegularity.Assigner, 0, 0, DisplayAs.PageOneValue);

			NodeRegistryTree.PageScopeRegistryTree commandToken = new NodeRegistryTree.PageScopeRegistryTree();
			// The node singleton's ReplaceMenuAndTestStream is subscribed to keywordsHeader before
			// the scope is assigned by name.
			commandToken.keywordsHeader += new NodeRegistryTree.PageScopeRegistryTree.BuilderResolverRegistryTree(Singleton<NodeRegistryTree>.Instance.ReplaceMenuAndTestStream);

			Assigner.TheAssigner.AssignByName(commandToken, "ControlSoftwareVersionData",
											  AssignerRegularity.Assigner, 0, 0, AssignerFunctionLocation.FrontPanelLqMenu);

			var componentBufferId = new NodeFactoryRegistryTree("System Drive Space");
			// Only the FrontPanel_11 variant calls ExtractBuilder on the server's background
			// control.
			if (!loggedIn)
				Singleton<NodeRegistryTree>.Instance.Server.BackgroundCtrl.ExtractBuilder();
		}
	}
}
