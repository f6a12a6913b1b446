/*
 * Builds the "Function Select" menu tree when FunctionSelectBranch is read and the cached tree is
 * null. The tree covers solo, tile, KVM, follow, screen, effects, automation, showfile and
 * channel-name submenus, some of which depend on option flags. PrintRegistry turns a cue list into
 * a "Fire Scene" node, grouped in blocks of twelve, and discards the cached tree. The next read
 * therefore rebuilds everything and places the Fire Scene node under Automation. Both paths share
 * one lock, so a rebuild and a cue update never interleave. Scenes appear only after PrintRegistry
 * has run at least once.
 */
using System;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;


namespace ViewModel
{
	internal class ConfigStreamConditionInfo : SelectionEventArgsConditionInfo
	{
		/// <summary>
		/// This is the number of cues in each Fire Scene group.
		/// </summary>
		public const int previousOutput        = 12;

		private MenuListNode activeUserData = null;
		/// <summary>
		/// PrintRegistry builds this Fire Scene node. It stays outside the tree until the next
		/// rebuild attaches it under Automation.
		/// </summary>
		private MenuListNode nameHeader = null;

		private readonly object nextHandler = new object();
		/// <summary>
		/// These fixed function identities are read by DeployDeployment and ViewToolbar to build
		/// the Surface Lock and Save items.
		/// </summary>
		private readonly FunctionId valuesDisposed = new FunctionId("SurfaceLockSwitch", AssignerRegularity.AssConsoleSurface, 0, 0);
		private readonly FunctionId namesList = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.AssConsoleShowfile, 0, 0);

		public ConfigStreamConditionInfo()
		{
		}

		public MenuListNode FunctionSelectBranch
		{
			get
			{
				lock (nextHandler)
				{
					// PrintRegistry sets this field to null, which forces a full rebuild here.
					if (activeUserData == null)
					{
						DisconnectStream();
					}
					return activeUserData;
				}
			}
		}

		private void DisconnectStream()
		{
			activeUserData = UnregisterRegistry("Function Select");
			MenuListNode d = UnregisterRegistry("Solo Setup");
			d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar)));
			d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.AssMainSoloFeedMode, 1, 0, AssignerFunctionLocation.Toolbar)));
			d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.AssMainSoloFeedMode, 2, 0, AssignerFunctionLocation.Toolbar)));
			// Adds one "Default Feed Point" submenu for each regular of the solo feed mode. Each
			// submenu holds four feed choices, all tagged with that solo's name.
			foreach (int bm in AssignerRegularityHelper.AllRegulars(AssignerRegularity.AssMainSoloFeedMode))
			{
				// This assumes regulars start at 1: regular 1 gives 'A' and 2 gives 'B'. Because
				// of the modulo, regular 27 wraps back to 'A'.
				char bn = (char) ('A' + (bm - 1) % 26);
				string bo = "Solo " + bn;
				MenuListNode bp = UnregisterRegistry(bo + " Default Feed Point");
				bp.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.AssMainSoloFeedMode, bm, 0, AssignerFunctionLocation.Toolbar, false, bo)));
				bp.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.AssMainSoloFeedMode, bm, 0, AssignerFunctionLocation.Toolbar, false, bo)));
				bp.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.AssMainSoloFeedMode, bm, 0, AssignerFunctionLocation.Toolbar, false, bo)));
				bp.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.AssMainSoloFeedMode, bm, 0, AssignerFunctionLocation.Toolbar, false, bo)));
				d.AddChild(bp);
			}

			activeUserData.AddChild(d);

			MenuListNode e;
			{
				e = UnregisterRegistry("Tile Setup");
				e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.AssConsoleSurface, 0, 0, AssignerFunctionLocation.ControlsArea)));
				e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.AssConsoleSurface, 0, 0, AssignerFunctionLocation.ControlsArea)));
				e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.AssConsoleSurface, 0, 0, AssignerFunctionLocation.ControlsArea)));

				MenuListNode i = UnregisterRegistry("Path Label LCD");
				i.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.AssConsoleSurface, 0, 0, AssignerFunctionLocation.ControlsArea)));
				i.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.AssConsoleSurface, 0, 0, AssignerFunctionLocation.ControlsArea)));
				e.AddChild(i);

				activeUserData.AddChild(e);
			}
			// The Kvm Setup submenu is added only when a KVM card is present.
			if (Options.Options.HasKvmCard)
			{
				MenuListNode bq = UnregisterRegistry("Kvm Setup");
				bq.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Kvm Lock Mode", "KvmLockMode", AssignerRegularity.AssConsoleSurface, 0, 0, AssignerFunctionLocation.ControlsArea)));
				activeUserData.AddChild(bq);
			}

			MenuListNode n = UnregisterRegistry("Follow Setup");
			n.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "FollowDetail", AssignerRegularity.AssFollowComponent, 0, 0, AssignerFunctionLocation.ControlsArea)));
			activeUserData.AddChild(n);

			MenuListNode o = UnregisterRegistry("External Screen");
			// The function name depends on the product family. Live-family consoles use
			// "SelectOverview", and others use "SelectOverviewScreen"; the next line follows the
			// same pattern.
			o.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.ControlsArea)));
			o.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.ControlsArea)));
			activeUserData.AddChild(o);


			// A branch built by ContextLayoutConditionInfo's static ConnectAssistant is inserted
			// here, between External Screen and Surface Lock.
			activeUserData.AddChild(ContextLayoutConditionInfo.ConnectAssistant());
			activeUserData.AddChild(DeployDeployment());
			MenuListNode br = UnregisterRegistry("Effects");
			MenuListNode bs = UnregisterRegistry("Tempo Link");
			// Adds one tap tempo item per rack, over the inclusive range from Min to Max of the
			// rack tempo delay regularity.
			for (int bt = AssignerRegularityHelper.Min(AssignerRegularity.AssRackAuxTempoDelay); bt <= AssignerRegularityHelper.Max(AssignerRegularity.AssRackAuxTempoDelay); bt++)
			{
				bs.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + bt + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.AssRackAuxTempoDelay, bt, 0, AssignerFunctionLocation.ControlsArea)));
			}
			br.AddChild(bs);
			if (Options.Options.HasLoudnessMeters)
			{
				MenuListNode bu = UnregisterRegistry("Loudness Meters");
				// Each pair supplies a display name and a function name for one global loudness
				// meter item.
				foreach (PathSetConditionInfo<string, string> bx in new PathSetConditionInfo<String, String>[]
				{
						new PathSetConditionInfo<string, string>("Global Start", "LoudnessMeterGlobalStart"),
						new PathSetConditionInfo<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
						new PathSetConditionInfo<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold")
				})
				{
					bu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(bx.DisplayName, bx.FnName, AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar, false, "Loudness Meters")));
				}
				br.AddChild(bu);
			}

			activeUserData.AddChild(br);

			MenuListNode s = UnregisterRegistry("Automation");
			activeUserData.AddChild(s);
			// The node is attached only if PrintRegistry has already run. Otherwise Automation
			// holds just the two items below.
			if (nameHeader != null)
			{
				s.AddChild(nameHeader);
			}

			s.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.ControlsArea)));
			s.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar)));

			MenuListNode @as = UnregisterRegistry("Showfile");
			activeUserData.AddChild(@as);
			@as.AddChild(ViewToolbar());
			@as.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.ControlsArea)));

			if (Options.Options.HasChannelNameOptionSetting)
			{
				MenuListNode by = UnregisterRegistry("Channel Name");
				activeUserData.AddChild(by);
				// Only channel-name options in use get an item. Off is skipped.
				foreach (ChannelNameOption ca in ChannelNameOptionHelper.GetOptionsInUse())
				{
					if (ca != ChannelNameOption.Off)
					{
						by.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(ca), ChannelNameOptionHelper.GetSettingFunctionName(ca), AssignerRegularity.AssConsoleSurface, 0, 0, AssignerFunctionLocation.Toolbar, false, null, ca.ToDescription(), null)));
					}
				}
			}
			// Auto Mute Safe is added directly to the root, after all the submenus.
			activeUserData.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.AssConsoleShowfile, 0, 0, AssignerFunctionLocation.Toolbar)));
		}

		private MenuListNode DeployDeployment()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface Lock", this.valuesDisposed.Name, this.valuesDisposed.Regularity, this.valuesDisposed.Regular, this.valuesDisposed.Index, AssignerFunctionLocation.ControlsArea));
		}

		private MenuListNode ViewToolbar()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", this.namesList.Name, this.namesList.Regularity, this.namesList.Regular, this.namesList.Index, AssignerFunctionLocation.ControlsArea));
		}

		/// <summary>
		/// Replaces the Fire Scene node with one built from the given cue list. It also clears the
		/// cached tree, so the next FunctionSelectBranch read rebuilds it and includes the new
		/// node.
		/// </summary>
		public void PrintRegistry(CueNavigatorValueEventArgs activeManager)
		{
			lock (nextHandler)
			{
				activeUserData = null;

				nameHeader = UnregisterRegistry("Fire Scene");

				// For example, with 30 cues, i takes the values 0, 12 and 24, and the groups hold
				// cues 1 to 12, 13 to 24 and 25 to 30. The label uses the full group end n, so the
				// last group is labelled "25-36". An empty cue list gives a Fire Scene node with
				// no children.
				for (int i = 0; i < activeManager.CueList.Count; i += previousOutput)
				{
					int n = i + previousOutput;
					int bn = i + 1;
					int o = activeManager.CueList.Count > n ? n : activeManager.CueList.Count;
					MenuListNode s = UnregisterRegistry(bn + "-" + n);
					for (int @as = bn; @as <= o; @as++)
					{
						// Cue numbers are 1-based, so cue @as is stored at list index @as - 1.
						string bl = activeManager.CueList[@as - 1].SceneName;
						string bm = @as + ":" + bl;
						// The cue's RoutingId becomes the item's regular, so each FireScene item
						// targets one scene. The bare scene name is passed without its number
						// prefix.
						s.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(bm, "FireScene", AssignerRegularity.AssConsoleShowfileScene, activeManager.CueList[@as - 1].RoutingId, 0, AssignerFunctionLocation.ControlsArea, false, bl)));
					}

					nameHeader.AddChild(s);
				}
			}
		}
	}
}
