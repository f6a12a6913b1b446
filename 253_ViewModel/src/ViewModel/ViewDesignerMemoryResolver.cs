/*
 * Builds the "Console Functions" menu tree of console setup functions on the first read of
 * FunctionSelectBranch and caches it in rootNode. Several branches and items are added only when
 * the matching Options.Options flags are set at build time. OpenPage turns a cue list into a "Fire
 * Scene" branch, paged twelve cues at a time, and clears rootNode. The next read then rebuilds the
 * tree with that branch under Automation. Both fields are read and written under syncRoot, and
 * until OpenPage has run, Automation holds no Fire Scene branch.
 */
namespace ViewModel
{
	internal class ViewDesignerMemoryResolver : MenuItemAttributeMemoryResolver
	{
		/// <summary>
		/// Used by OpenPage as the number of cues on each Fire Scene page.
		/// </summary>
		public const int childColor = 12;

		private PRIRORA.UIFramework.MenuListNode rootNode;

		private PRIRORA.UIFramework.MenuListNode fireSceneNode;

		private readonly object syncRoot = new object();

		/// <summary>
		/// These three function ids are read back through Name, Regularity, Regular and Index by
		/// CreateSurfaceLockNode, CreateShowfileSaveNode and CreateClearQueryNode.
		/// </summary>
		private readonly PRIRORA.NetworkTypes.FunctionId surfaceLockFunction = new PRIRORA.NetworkTypes.FunctionId("SurfaceLockSwitch", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0);

		private readonly PRIRORA.NetworkTypes.FunctionId showfileSaveFunction = new PRIRORA.NetworkTypes.FunctionId("ShowfileSaveSwitch", PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0);

		private readonly PRIRORA.NetworkTypes.FunctionId clearQueryFunction = new PRIRORA.NetworkTypes.FunctionId("QueryManager.ClearQuery", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0);

		/// <summary>
		/// Returns the cached tree. It builds the tree under syncRoot when rootNode is null, which
		/// is the case at first use and after each OpenPage call.
		/// </summary>
		public PRIRORA.UIFramework.MenuListNode FunctionSelectBranch
		{
			get
			{
				lock (syncRoot)
				{
					if (rootNode == null)
					{
						BuildFunctionSelectBranch();
					}
					return rootNode;
				}
			}
		}

		public ViewDesignerMemoryResolver()
		{
		}

		/// <summary>
		/// Called only with syncRoot held. Top-level branches are appended in a fixed order that
		/// sets their order in the menu, with Clear Query always last.
		/// </summary>
		private void BuildFunctionSelectBranch()
		{
			rootNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Console Functions");
			PRIRORA.UIFramework.MenuListNode soloSetupNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Solo Setup");
			// The two additive solo items share one function name and differ only by regular, 1
			// for A and 2 for B, matching the letters the loop below derives.
			soloSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold)));
			soloSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", PRIRORA.NetworkTypes.AssignerRegularity.gLogic24, 1, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold)));
			soloSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", PRIRORA.NetworkTypes.AssignerRegularity.gLogic24, 2, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold)));
			// Adds one feed point branch per gLogic24 regular. Each branch holds four feed point
			// functions bound to that regular and tagged with the solo name.
			foreach (int soloBus in PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(PRIRORA.NetworkTypes.AssignerRegularity.gLogic24))
			{
				// Maps the regular to a letter starting at 'A' (65): regular 1 gives 'A' and 2
				// gives 'B', and the modulo wraps so 27 gives 'A' again.
				char soloLetter = (char)(65 + (soloBus - 1) % 26);
				string soloName = string.Concat("Solo ", soloLetter.ToString());
				PRIRORA.UIFramework.MenuListNode feedPointNode = MenuItemAttributeMemoryResolver.DisposeBitmap(string.Concat(soloName, " Default Feed Point"));
				feedPointNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", PRIRORA.NetworkTypes.AssignerRegularity.gLogic24, soloBus, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold, false, soloName)));
				feedPointNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", PRIRORA.NetworkTypes.AssignerRegularity.gLogic24, soloBus, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold, false, soloName)));
				feedPointNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", PRIRORA.NetworkTypes.AssignerRegularity.gLogic24, soloBus, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold, false, soloName)));
				feedPointNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", PRIRORA.NetworkTypes.AssignerRegularity.gLogic24, soloBus, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold, false, soloName)));
				soloSetupNode.AddChild(feedPointNode);
			}
			rootNode.AddChild(soloSetupNode);
			PRIRORA.UIFramework.MenuListNode tileSetupNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Tile Setup");
			// The Tile Setup items use the latch location with gBool1, unlike the press-and-hold
			// solo items above.
			tileSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			tileSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			tileSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			tileSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			// Path Label LCD is nested inside Tile Setup rather than added to the root.
			PRIRORA.UIFramework.MenuListNode pathLabelNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Path Label LCD");
			pathLabelNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			pathLabelNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			tileSetupNode.AddChild(pathLabelNode);
			rootNode.AddChild(tileSetupNode);
			// Channel View Options exists only when HasKvmCard is set, so the number of root
			// branches varies with the options.
			if (Options.Options.HasKvmCard)
			{
				PRIRORA.UIFramework.MenuListNode channelViewNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Channel View Options");
				channelViewNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Anchor Channel View", "KvmLockMode", PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
				rootNode.AddChild(channelViewNode);
			}
			PRIRORA.UIFramework.MenuListNode followSetupNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Follow Setup");
			followSetupNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Follow Mode On/Off", "FollowDetail", PRIRORA.NetworkTypes.AssignerRegularity.gLogic1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			rootNode.AddChild(followSetupNode);
			PRIRORA.UIFramework.MenuListNode externalScreenNode = MenuItemAttributeMemoryResolver.DisposeBitmap("External Screen");
			// Live-family systems use a different function name for each external screen item,
			// while the label stays the same.
			externalScreenNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Overview", (Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen"), PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			externalScreenNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Automation", (Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen"), PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			rootNode.AddChild(externalScreenNode);
			// Inserts the node returned by ReferenceStackMemoryResolver.ProcessImage between
			// External Screen and Surface Lock.
			rootNode.AddChild(ReferenceStackMemoryResolver.ProcessImage());
			rootNode.AddChild(this.CreateSurfaceLockNode());
			PRIRORA.UIFramework.MenuListNode effectsNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Effects");
			PRIRORA.UIFramework.MenuListNode tempoLinkNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Tempo Link");
			// Loops over every kEffects regular from Min to Max inclusive, giving one tap tempo
			// item per rack, all with the same function name. A rack value of 3, for instance, is
			// labelled "Rack 3 Tap Tempo" and bound to regular 3.
			for (int rack = PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(PRIRORA.NetworkTypes.AssignerRegularity.kEffects); rack <= PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.kEffects); rack++)
			{
				tempoLinkNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(string.Concat("Rack ", rack, " Tap Tempo"), "TapTempoFunction.TempoDelay", PRIRORA.NetworkTypes.AssignerRegularity.kEffects, rack, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			}
			effectsNode.AddChild(tempoLinkNode);
			// Loudness Meters is added inside Effects only when HasLoudnessMeters is set;
			// otherwise Effects holds just Tempo Link.
			if (Options.Options.HasLoudnessMeters)
			{
				PRIRORA.UIFramework.MenuListNode loudnessNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Loudness Meters");
				// Each entry pairs a display name with the function name its menu item is bound
				// to.
				ProcessDictionaryMemoryResolver<string, string>[] loudnessFunctions = new ProcessDictionaryMemoryResolver<string, string>[] { new ProcessDictionaryMemoryResolver<string, string>("Global Start", "LoudnessMeterGlobalStart"), new ProcessDictionaryMemoryResolver<string, string>("Global Stop", "LoudnessMeterGlobalStop"), new ProcessDictionaryMemoryResolver<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold") };
				for (int l = 0; l < (int)loudnessFunctions.Length; l++)
				{
					ProcessDictionaryMemoryResolver<string, string> entry = loudnessFunctions[l];
					// Every loudness item is press-and-hold gBool3 with regular 0 and carries
					// "Loudness Meters" as its extra text.
					loudnessNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(entry.DisplayName, entry.FnName, PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold, false, "Loudness Meters")));
				}
				effectsNode.AddChild(loudnessNode);
			}
			rootNode.AddChild(effectsNode);
			PRIRORA.UIFramework.MenuListNode automationNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Automation");
			// Automation is attached to the root before its children are added. This works because
			// the children are added to the same node instance.
			rootNode.AddChild(automationNode);
			// Only OpenPage sets fireSceneNode. The same node is reattached on each rebuild until
			// the next OpenPage replaces it.
			if (this.fireSceneNode != null)
			{
				automationNode.AddChild(this.fireSceneNode);
			}
			automationNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Scene Name", "RenameScene", PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			automationNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold)));
			PRIRORA.UIFramework.MenuListNode showfileNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Showfile");
			rootNode.AddChild(showfileNode);
			// Save comes first in Showfile, then Save As.
			showfileNode.AddChild(this.CreateShowfileSaveNode());
			showfileNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch)));
			// Channel Name gets one item per option in use, skipping Undefined. Each label and
			// function name come from ChannelNameOptionHelper, and EnumExtensions.ToDescription of
			// the option is passed as an extra argument.
			if (Options.Options.HasChannelNameOptionSetting)
			{
				PRIRORA.UIFramework.MenuListNode channelNameNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Channel Name");
				rootNode.AddChild(channelNameNode);
				foreach (PRIRORA.NetworkTypes.ChannelNameOption option in PRIRORA.NetworkTypes.ChannelNameOptionHelper.GetOptionsInUse())
				{
					if (option == PRIRORA.NetworkTypes.ChannelNameOption.Undefined)
					{
						continue;
					}
					channelNameNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(PRIRORA.NetworkTypes.ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(option), PRIRORA.NetworkTypes.ChannelNameOptionHelper.GetSettingFunctionName(option), PRIRORA.NetworkTypes.AssignerRegularity.gBool1, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold, false, null, PRIRORA.UtilsLib.EnumExtensions.ToDescription(option), null)));
				}
			}
			// Auto Mute Safe is a direct root item, not a branch, and appears only when
			// HasMuteSafe is set.
			if (Options.Options.HasMuteSafe)
			{
				rootNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", PRIRORA.NetworkTypes.AssignerRegularity.gBool3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold)));
			}
			rootNode.AddChild(this.CreateClearQueryNode());
		}

		/// <summary>
		/// Each of these three helpers wraps one of the readonly function ids in a latch item. The
		/// ids never change, so every rebuild yields the same functions.
		/// </summary>
		private PRIRORA.UIFramework.MenuListNode CreateSurfaceLockNode()
		{
			return new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Surface Lock", this.surfaceLockFunction.Name, this.surfaceLockFunction.Regularity, this.surfaceLockFunction.Regular, this.surfaceLockFunction.Index, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch));
		}

		private PRIRORA.UIFramework.MenuListNode CreateClearQueryNode()
		{
			return new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Clear Query", this.clearQueryFunction.Name, this.clearQueryFunction.Regularity, this.clearQueryFunction.Regular, this.clearQueryFunction.Index, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch));
		}

		private PRIRORA.UIFramework.MenuListNode CreateShowfileSaveNode()
		{
			return new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Save", this.showfileSaveFunction.Name, this.showfileSaveFunction.Regularity, this.showfileSaveFunction.Regular, this.showfileSaveFunction.Index, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch));
		}

		/// <summary>
		/// Rebuilds the Fire Scene branch from cueArgs.CueList and clears rootNode, so
		/// FunctionSelectBranch rebuilds the whole tree on its next read. The lock keeps a reader
		/// from seeing the cleared root or a half-built branch.
		/// </summary>
		public void OpenPage(PRIRORA.NetworkTypes.CueNavigatorValueEventArgs cueArgs)
		{
			lock (this.syncRoot)
			{
				this.rootNode = null;
				// A new node replaces any earlier one, so pages from a previous cue list are
				// dropped. An empty list leaves the branch with no pages.
				this.fireSceneNode = MenuItemAttributeMemoryResolver.DisposeBitmap("Fire Scene");
				// Steps through the list one page of childColor cues at a time, with i as the
				// zero-based index of the page's first cue.
				for (int i = 0; i < cueArgs.CueList.Count; i += childColor)
				{
					int pageEnd = i + childColor;
					int pageStart = i + 1;
					// Clamps the last cue number to the list size. With 30 cues, the third page
					// has i = 24, pageStart 25, pageEnd 36 and lastCue 30.
					int lastCue = (cueArgs.CueList.Count > pageEnd ? pageEnd : cueArgs.CueList.Count);
					// The label uses pageEnd rather than lastCue, so that third page is labelled
					// "25-36" while it holds cues 25 to 30.
					PRIRORA.UIFramework.MenuListNode pageNode = MenuItemAttributeMemoryResolver.DisposeBitmap(string.Concat(pageStart, "-", pageEnd));
					for (int cueNumber = pageStart; cueNumber <= lastCue; cueNumber++)
					{
						// cueNumber is one-based, so cueNumber - 1 indexes the list.
						string sceneName = cueArgs.CueList[cueNumber - 1].SceneName;
						string label = string.Concat(cueNumber, ":", sceneName);
						// The label joins the cue number, a colon and the scene name. The item is
						// bound to FireScene on gEncoder2, with the cue's RoutingId as the
						// regular.
						pageNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(label, "FireScene", PRIRORA.NetworkTypes.AssignerRegularity.gEncoder2, cueArgs.CueList[cueNumber - 1].RoutingId, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionLatch, false, sceneName)));
					}
					this.fireSceneNode.AddChild(pageNode);
				}
			}
		}
	}
}
