/*
 * Builds the "Console Functions" menu tree of soft-key function items, lazily and under a lock.
 * Some sections are included only when the matching Options flags are set. RebuildMenuItem turns a
 * cue list into a "Fire Scene" branch of numbered groups of versionMap scenes and clears the
 * cached tree. The next read of FunctionSelectBranch therefore rebuilds the whole tree and places
 * the new Fire Scene branch under Automation. Three FunctionId fields hold the name, regularity,
 * regular and index that their helper methods copy into the Surface Lock, Showfile Save and Clear
 * Query items.
 */
using System;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;

namespace ViewModel
{
	internal class ViewScopeActivityService : DriveActivityService
	{
		#region Private Variables

		/// <summary>
		/// The number of cues in each Fire Scene group.
		/// </summary>
		public const int versionMap = 12;
		private MenuListNode functionSelectBranch;
		/// <summary>
		/// Stays null until RebuildMenuItem has run. Until then the Automation branch is built
		/// without it.
		/// </summary>
		private MenuListNode fireSceneBranch;
		private readonly object syncRoot = new object();
		/// <summary>
		/// The helper methods copy each part of these IDs into a menu item, so changing an ID here
		/// changes the matching item.
		/// </summary>
		private readonly FunctionId surfaceLockFunction = new FunctionId("SurfaceLockSwitch", AssignerRegularity.NotSet, 0, 0);
		private readonly FunctionId showfileSaveFunction = new FunctionId("ShowfileSaveSwitch", AssignerRegularity.GlobalUserKeys, 0, 0);
		private readonly FunctionId clearQueryFunction = new FunctionId("QueryManager.ClearQuery", AssignerRegularity.NotSet, 0, 0);


		#endregion

		#region Constructors

		public ViewScopeActivityService()
		{
		}

		#endregion

		#region Public Methods

		public MenuListNode FunctionSelectBranch
		{
			get
			{
				lock (syncRoot)
				{
					// A null field means the tree was never built or was cleared by
					// RebuildMenuItem. Either way it is rebuilt here while the lock is held.
					if (functionSelectBranch == null) BuildFunctionSelectBranch();
					return functionSelectBranch;
				}
			}
		}

		#endregion

		#region Private Methods

		private void BuildFunctionSelectBranch()
		{
			// The field is set first, and the sections are then appended in the order they appear
			// below. That order is the order of the menu.
			functionSelectBranch = FormatToolbox("Console Functions");

			var soloSetupTree = FormatToolbox("Solo Setup");
			soloSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay)));
			// Additive Solo A and B use the fixed regulars 1 and 2, not the loop below.
			soloSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.MainSoloChannel, 1, 0, AssignerFunctionLocation.LeftOfDisplay, false, null)));
			soloSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.MainSoloChannel, 2, 0, AssignerFunctionLocation.LeftOfDisplay, false, null)));
			// Adds one default feed point sub-branch for each regular of MainSoloChannel.
			foreach (int i in AssignerRegularity.MainSoloChannel.AllRegulars())
			{
				// Maps regular 1 to 'A' and 2 to 'B'. The result wraps after 26, so regular 27
				// gives 'A' again.
				char soloChar = (char)('A' + ((i - 1) % 26));
				string soloAName = "Solo " + soloChar;
				MenuListNode soloSetupABranch = FormatToolbox(soloAName + " Default Feed Point");
				// All four feed items of a channel pass the same solo name, such as "Solo A", as
				// an extra argument.
				soloSetupABranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.MainSoloChannel, i, 0, AssignerFunctionLocation.LeftOfDisplay, false, soloAName)));
				soloSetupABranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.MainSoloChannel, i, 0, AssignerFunctionLocation.LeftOfDisplay, false, soloAName)));
				soloSetupABranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.MainSoloChannel, i, 0, AssignerFunctionLocation.LeftOfDisplay, false, soloAName)));
				soloSetupABranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.MainSoloChannel, i, 0, AssignerFunctionLocation.LeftOfDisplay, false, soloAName)));
				soloSetupTree.AddChild(soloSetupABranch);
			}
			functionSelectBranch.AddChild(soloSetupTree);

			var tileSetupTree = FormatToolbox("Tile Setup");
			tileSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.RowBelow)));
			tileSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.RowBelow)));
			tileSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.RowBelow)));
			tileSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.RowBelow)));

			var channelBranch = FormatToolbox("Path Label LCD");
			channelBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.RowBelow)));
			channelBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.RowBelow)));
			tileSetupTree.AddChild(channelBranch);
			functionSelectBranch.AddChild(tileSetupTree);

		    // The Channel View Options section is added only when a KVM card is present.
		    if (Options.Options.HasKvmCard)
		    {
                var kvmSetupBranch = FormatToolbox("Channel View Options");
                kvmSetupBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "KvmLockMode", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.RowBelow)));
                functionSelectBranch.AddChild(kvmSetupBranch);
            }
			var followSetupTree = FormatToolbox("Follow Setup");
			followSetupTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "FollowDetail", AssignerRegularity.FollowSetup, 0, 0, AssignerFunctionLocation.RowBelow)));
		    functionSelectBranch.AddChild(followSetupTree);
			var externalScreenTree = FormatToolbox("External Screen");
			// The function name depends on IsLiveFamily, while the display name stays the same.
			externalScreenTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.RowBelow)));
			externalScreenTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.RowBelow)));
			functionSelectBranch.AddChild(externalScreenTree);

			functionSelectBranch.AddChild(LineTreeActivityService.ListControl());
			functionSelectBranch.AddChild(CreateSurfaceLockNode());

		    {
                var toolsBranch = FormatToolbox("Effects");
                {
                    var tempoLinkBranch = FormatToolbox("Tempo Link");
                    // Min and Max are both included, so there is one Tap Tempo item for each rack.
                    // All of them share one function name and differ only in the regular.
                    for (int rack = AssignerRegularity.Miscellaneous.Min(); rack <= AssignerRegularity.Miscellaneous.Max(); rack++)
                    {
                        tempoLinkBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.Miscellaneous, rack, 0, AssignerFunctionLocation.RowBelow)));
                    }
                    toolsBranch.AddChild(tempoLinkBranch);
                }
			    if (Options.Options.HasLoudnessMeters)
			    {
			        var loudnessBranch = FormatToolbox("Loudness Meters");
                    // Each anonymous pair links a display label to its function name.
                    foreach (var item in new[] { new { UserKeyName = "Global Start", UserKeyFnName = "LoudnessMeterGlobalStart"}, 
				                                       new { UserKeyName = "Global Stop" , UserKeyFnName = "LoudnessMeterGlobalStop" },
				                                       new { UserKeyName = "Global Reset", UserKeyFnName = "LoudnessMeterGlobalReset.PressHold" } })
			        {
			            // "Loudness Meters" is passed as an extra argument to all three items.
			            var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem(item.UserKeyName, item.UserKeyFnName, AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay, false, "Loudness Meters");
			            loudnessBranch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
			        }
			        toolsBranch.AddChild(loudnessBranch);
			    }
				functionSelectBranch.AddChild(toolsBranch);
				var automationBranch = FormatToolbox("Automation");

			    functionSelectBranch.AddChild(automationBranch);
				// Whether Automation gets a Fire Scene child depends on whether RebuildMenuItem
				// has run before this build.
				if (fireSceneBranch != null) automationBranch.AddChild(fireSceneBranch);
				automationBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.RowBelow)));
                automationBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay)));

				var showfileBranch = FormatToolbox("Showfile");
				functionSelectBranch.AddChild(showfileBranch);

				showfileBranch.AddChild(CreateShowfileSaveNode());
				showfileBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.RowBelow)));
                // Only the options in use are listed.
                if (Options.Options.HasChannelNameOptionSetting)
                {
				    var chanNameBranch = FormatToolbox("Channel Name");
				    functionSelectBranch.AddChild(chanNameBranch);
				    foreach (var option in ChannelNameOptionHelper.GetOptionsInUse()) 
				    {
						// None is skipped, so it never appears as a menu item.
						if (option == ChannelNameOption.None) continue;
						// The helper supplies the display name and the function name for each
						// option. The option's description is the last argument.
						chanNameBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(option), ChannelNameOptionHelper.GetSettingFunctionName(option), AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.LeftOfDisplay, false, null, option.ToDescription())));
				    }
				}
			    if (Options.Options.HasMuteSafe)
			    {
                    functionSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.GlobalUserKeys, 0, 0, AssignerFunctionLocation.LeftOfDisplay)));
			    }
				// Clear Query is always added last, whatever options are set.
				functionSelectBranch.AddChild(CreateClearQueryNode());
			}
		}

		private MenuListNode CreateSurfaceLockNode()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Surface Lock", surfaceLockFunction.Name, surfaceLockFunction.Regularity, surfaceLockFunction.Regular, surfaceLockFunction.Index, AssignerFunctionLocation.RowBelow));
		}

		private MenuListNode CreateClearQueryNode()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Query", clearQueryFunction.Name, clearQueryFunction.Regularity, clearQueryFunction.Regular, clearQueryFunction.Index, AssignerFunctionLocation.RowBelow));
		}

	    private MenuListNode CreateShowfileSaveNode()
	    {
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save", showfileSaveFunction.Name, showfileSaveFunction.Regularity, showfileSaveFunction.Regular, showfileSaveFunction.Index, AssignerFunctionLocation.RowBelow));
	    }

		/// <summary>
		/// Uses the same lock as the getter, so a rebuild cannot interleave with a tree build.
		/// Clearing the field forces the next read to rebuild the tree around the new Fire Scene
		/// branch.
		/// </summary>
		public void RebuildMenuItem(CueNavigatorValueEventArgs cueNavigatorArgs)
		{
			lock (syncRoot)
			{
				 functionSelectBranch = null;
				fireSceneBranch = FormatToolbox("Fire Scene");
				// Steps i by versionMap. With 30 cues, i takes the values 0, 12 and 24, giving
				// items 1-12, 13-24 and 25-30. An empty list leaves Fire Scene with no children.
				for (int i = 0; i < cueNavigatorArgs.CueList.Count; i += versionMap)
				{
					int lastInGroup = i + versionMap;
					int firstIndex = i + 1;
					// Caps the last item at the list count so a short final group does not index
					// past the end. The group label is built from lastInGroup, not from this cap.
					int lastIndex = cueNavigatorArgs.CueList.Count > lastInGroup ? lastInGroup : cueNavigatorArgs.CueList.Count;
					var indexTree = FormatToolbox(firstIndex + "-" + lastInGroup);
					// j counts from 1, so each cue is read at index j - 1, and its menu name
					// starts with that 1-based number followed by a colon.
					for (int j = firstIndex; j <= lastIndex; j++)
					{
						var rawSceneName = cueNavigatorArgs.CueList[j - 1].SceneName;
						var menuSceneName = j + ":"  + rawSceneName;

					    // The regular is the cue's RoutingId, not its position in the list. The
					    // unprefixed scene name is passed as the extra argument.
					    indexTree.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(menuSceneName, "FireScene", AssignerRegularity.SoftkeysCueNavigator, cueNavigatorArgs.CueList[j - 1].RoutingId, 0, AssignerFunctionLocation.RowBelow, false, rawSceneName)));
					}
                    fireSceneBranch.AddChild(indexTree);
				}
			}
		}
		#endregion
	}
}
