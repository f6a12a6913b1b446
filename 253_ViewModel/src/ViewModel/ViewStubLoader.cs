/*
 * Builds a tree of soft-key function menus under a "Function Select" root, creating it on first
 * use and caching it. Each leaf pairs a label with a function name, regularity, index and surface
 * or overlay location. The first read of FunctionSelectBranch runs InsertConfig, which adds some
 * branches only when the matching Options flags are set. UncheckReference drops the cached tree
 * and builds a "Fire Scene" branch from a cue list, in pages of twelve. The next read rebuilds the
 * tree with that branch first under Automation, so Fire Scene appears only after UncheckReference
 * has run.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UtilsLib;
using ViewModel;

namespace ViewModel
{
	internal class ViewStubLoader : ClientLayoutStubLoader
	{
		/// <summary>
		/// Page size for the Fire Scene sub-lists: each sub-list holds at most this many cues.
		/// </summary>
		public const int lastOptions = 12;

		/// <summary>
		/// Cached root of the menu tree; null means the next read of FunctionSelectBranch rebuilds
		/// it.
		/// </summary>
		private MenuListNode outputList;

		/// <summary>
		/// Fire Scene branch built by UncheckReference; stays null until that method runs, and is
		/// then reused by each rebuild.
		/// </summary>
		private MenuListNode nextWrapper;

		/// <summary>
		/// Source of the name, regularity and indices for the "Surface Lock" item built in
		/// SearchComponent.
		/// </summary>
		private readonly FunctionId rootWrapper =
				new FunctionId("SurfaceLockSwitch", AssignerRegularity.Undefined, 0, 0);

		/// <summary>
		/// Source of the name, regularity and indices for the "Save" item built in RemoveSymbol.
		/// </summary>
		private readonly FunctionId childId=
				new FunctionId("ShowfileSaveSwitch", AssignerRegularity.None, 0, 0);

		public MenuListNode FunctionSelectBranch
		{
			get
			{
				// Builds on first access or after UncheckReference has cleared the cache.
				if (outputList == null)
					InsertConfig();
				return outputList;
			}
		}

		void InsertConfig()
		{
			outputList = AllocateCommand("Function Select");

			var soloList = AllocateCommand("Solo Setup");
			// The two Additive Solo items share one function name and differ only by their Solo
			// index, 1 or 2.
			soloList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable",
				AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Surface, false, "", "")));
			soloList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo",
				AssignerRegularity.Solo, 1, 0, AssignerFunctionLocation.Surface, false, "", "")));
			soloList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo",
				AssignerRegularity.Solo, 2, 0, AssignerFunctionLocation.Surface, false, "", "")));
			outputList.AddChild(soloList);

			var tileList = AllocateCommand("Tile Setup");
			tileList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode",
				AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			tileList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode",
				AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			tileList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode",
				AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			// Path Label LCD is a sub-branch inside Tile Setup, not a top-level entry.
			var lcdList = AllocateCommand("Path Label LCD");
			lcdList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch",
				AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			lcdList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch",
				AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			tileList.AddChild(lcdList);
			outputList.AddChild(tileList);

			if (Options.Options.HasKvmCard)
			{
				var specialList = AllocateCommand("Kvm Setup");
				specialList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Kvm Lock Mode", "KvmLockMode",
					AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
				outputList.AddChild(specialList);
			}


			var followBranch = AllocateCommand("Follow Setup");
			followBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "FollowDetail",
				AssignerRegularity.Follow, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			outputList.AddChild(followBranch);

			var showScreenList = AllocateCommand("External Screen");
			// The function name sent depends on whether the console is in the Live family, while
			// the label stays the same.
			showScreenList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview",
				Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen",
				AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			showScreenList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation",
				Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen",
				AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			outputList.AddChild(showScreenList);



			outputList.AddChild(ConfigListStubLoader.DetachBitmap());
			outputList.AddChild(SearchComponent());

			var effectsList = AllocateCommand("Effects");

			var tapList = AllocateCommand("Tempo Link");
            // Adds one Tap Tempo item for each index in the Der range, passing that index as the
            // item's regular index.
            for (var i = AssignerRegularity.Der.Min(); i <= AssignerRegularity.Der.Max(); i++)
				tapList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem($"Rack {i} Tap Tempo", "TapTempoFunction.TempoDelay",
					AssignerRegularity.Der, i, 0, AssignerFunctionLocation.Overlay, false, "", "")));

			effectsList.AddChild(tapList);

			if (Options.Options.HasLoudnessMeters)
			{
				var loudMeter = AllocateCommand("Loudness Meters");
				// Each PageProviderStubLoader here only carries a display label and a function
				// name for one loudness-meter item.
				foreach (var item in new[]
				{
					new PageProviderStubLoader<string, string>("Global Start", "LoudnessMeterGlobalStart"),
					new PageProviderStubLoader<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
					new PageProviderStubLoader<string, string>("Global Reset", "LoudnessMeterGlobalReset.PressHold")
				})
				{
					// These items carry "Loudness Meters" in the first of the two trailing string
					// arguments, where most other items pass an empty string.
					loudMeter.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.DisplayName, item.FnName,
						AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Surface, false, "Loudness Meters", "")));
				}

				effectsList.AddChild(loudMeter);
			}

			outputList.AddChild(effectsList);

			{ // Automation ---------------------------
				var automation = AllocateCommand("Automation");
				outputList.AddChild(automation);
				// Even an empty Fire Scene branch, built from a list with no cues, is non-null and
				// is added here.
				if (nextWrapper != null )
					automation.AddChild(nextWrapper); 

				automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene",
					AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));

				automation.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "AutomationGroupMode",
					AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));
			

				{ // Showfile ---------------------------

					var snapshotList = AllocateCommand("Showfile");
					// Showfile and Channel Name are added to the root, not to Automation, even
					// though they sit inside the Automation block.
					outputList.AddChild(snapshotList);
					snapshotList.AddChild(RemoveSymbol());
					snapshotList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs",
						AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Overlay, false, "", "")));

				} // end Showfile

				{ // Channel Name -------------------

					if (Options.Options.HasChannelNameOptionSetting)
					{
						var nameList = AllocateCommand("Channel Name");
						outputList.AddChild(nameList);
						// Label is skipped; every other option in use gets its own setting item.
						foreach (var item in ChannelNameOptionHelper.GetOptionsInUse())
							if (item != ChannelNameOption.Label)
								nameList.AddChild(new FunctionMenuListNode(
									new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(item),
										ChannelNameOptionHelper.GetSettingFunctionName(item), AssignerRegularity.Undefined,0,0,
										AssignerFunctionLocation.Surface, false, "",
										PackageSiteStubLoader.ConnectWindow(item))));
					}
				} // end Channel Names
			} // end Automation
		}

		MenuListNode SearchComponent()
		{
			var searchInfo = new SoftKeyFunctionMenuItem("Surface Lock",
				rootWrapper.Name, rootWrapper.Regularity, rootWrapper.Regular, rootWrapper.Index,
				AssignerFunctionLocation.Overlay, false, "", "");
			return new FunctionMenuListNode(searchInfo);
		}


		MenuListNode RemoveSymbol()
		{
			// The label "Save" is set here; the function identity comes from childId.
			var searchInfo = new SoftKeyFunctionMenuItem("Save" , childId.Name, childId.Regularity, childId.Regular, childId.Index,
				AssignerFunctionLocation.Overlay, false, "", "");
			return new FunctionMenuListNode(searchInfo);
		}

		public void UncheckReference(CueNavigatorValueEventArgs urlList)
		{
			// Clearing the cache makes the next FunctionSelectBranch read rebuild the tree so that
			// it includes the new Fire Scene branch.
			outputList = null;

			nextWrapper = AllocateCommand("Fire Scene");

			// With 30 cues the loop runs for i = 0, 12 and 24, which gives scenes 1-12, 13-24 and
			// 25-30.
			for (var i = 0 ; i < urlList.CueList.Count; i += lastOptions)
			{
				var last = i + lastOptions;
				var begin = i + 1;
				// Clamps the last page to the list length; with 30 cues, the third page stops at
				// 30 instead of 36.
				var end = urlList.CueList.Count > last ? last : urlList.CueList.Count ;

				// The label uses last rather than end, so the third page above is labelled "25-36"
				// while it holds scenes 25 to 30.
				var listRange = $"{begin}-{last}";
				var subList = AllocateCommand(listRange);

				for (var j = begin; j <= end; j++)
				{
					// The scene numbers j start at 1, so j - 1 gives the zero-based position in
					// CueList.
					var keyName = urlList.CueList[j - 1].SceneName;
					var keyLabel = $"{j}:{keyName}";
					// The cue's RoutingId goes in the regular-index slot, and the scene name goes
					// in the first trailing string.
					subList.AddChild(new FunctionMenuListNode(
						new SoftKeyFunctionMenuItem(keyLabel, "FireScene", AssignerRegularity.Scene, urlList.CueList[j - 1].RoutingId,
							0, AssignerFunctionLocation.Overlay, false, keyName, "")));
				}

				nextWrapper.AddChild(subList);
			}
		}

	} // End ViewStubLoader
}
