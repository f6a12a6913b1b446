/*
 * Builds the "Console Functions" soft-key menu tree, nesting setup branches for solo, tiles,
 * external screen, effects, automation, showfile, talkback and more, and adding some of them only
 * when the matching console option flag is set. FormatQueue assembles the tree on each call and
 * reads the option flags at that moment. Function ids created in the constructor back the Surface
 * Lock, showfile Save and Clear Query items. EditPartition builds a "Fire Scene" branch from a cue
 * list and stores it under a lock on valuesList. FormatQueue reads that stored branch under the
 * same lock and attaches it under "Automation" once one exists. EditSelection has the label
 * monitor watch talkback group paths, whose labels FormatQueue uses to title the talkback items.
 */
using System;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal class GroupOptionsLineContext : ConditionServiceLineContext
	{
		#region Readonly Fields

		/// <summary>
		/// Global "SurfaceLockSwitch" function, read by IncreaseImage to build the "Surface Lock"
		/// item.
		/// </summary>
		private readonly FunctionId containerPosition;
		
		/// <summary>
		/// External-screen "ShowfileSaveSwitch" function, read by ToggleAssistant to build the
		/// showfile "Save" item.
		/// </summary>
		private readonly FunctionId addressToken;
		/// <summary>
		/// Global "QueryManager.ClearQuery" function, read by PublishBookmark to build the "Clear
		/// Query" item.
		/// </summary>
		private readonly FunctionId propStoreSet;
		/// <summary>
		/// Used only as the lock object that guards lastAddress between EditPartition and
		/// FormatQueue.
		/// </summary>
		private readonly object valuesList;
		
		#endregion

		#region Constants

		/// <summary>
		/// Number of cues in each numbered sub-branch of the Fire Scene branch built by
		/// EditPartition.
		/// </summary>
		public const Int32 firstContainer = 12;

		#endregion

		#region Private Variables

		/// <summary>
		/// Latest Fire Scene branch from EditPartition; it stays null until the first call, and
		/// FormatQueue then leaves it out.
		/// </summary>
		private MenuListNode lastAddress;

		#endregion

		#region Public Functions

		public GroupOptionsLineContext()
		{
			valuesList = new Object();

			containerPosition=new FunctionId("SurfaceLockSwitch",AssignerRegularity.Global);
			
			addressToken=new FunctionId("ShowfileSaveSwitch",AssignerRegularity.ExternalScreen);
			propStoreSet=new FunctionId("QueryManager.ClearQuery",AssignerRegularity.Global);
		}

		/// <summary>
		/// Does nothing when the console has no talkback groups, matching FormatQueue, which only
		/// builds talkback items under the same flag.
		/// </summary>
		public void EditSelection()
		{
			if (Options.Options.HasTalkbackGroups)
			{
				PathLabelsMonitor.MonitorRegularities(new[] { AssignerRegularity.TalkbackGroupIn });
			}
		}

		#endregion

		#region Internal Functions

		/// <summary>
		/// Sibling branches are attached to the root in the order of the AddChild calls below.
		/// Branches guarded by Options flags are simply left out when the flag is off.
		/// </summary>
		internal MenuListNode FormatQueue()
		{
			MenuListNode solverMenuItem=ConditionServiceLineContext.RegisterTextFile("Console Functions");

			MenuListNode planMenuItem = ConditionServiceLineContext.RegisterTextFile("Solo Setup");
			// Additive Solo A and B share one function name and differ only by regular number 1 or
			// 2.
			planMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("SIP", "SoloInPlaceEnable", AssignerRegularity.ExternalScreen)));
			planMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo A", "AdditiveSolo", AssignerRegularity.Solo, 1)));
			planMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Additive Solo B", "AdditiveSolo", AssignerRegularity.Solo, 2)));
			
			// One default-feed-point branch per solo regular, each with four feed choices that
			// carry the same regular number and the "Solo X" caption.
			foreach (Int32 itemColumn in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Solo))
			{
				// Maps the regular number to a letter: 1 gives 'A', 2 gives 'B', and 27 wraps back
				// to 'A' through the modulo 26.
				Char planTitleOutput = (Char)('A' + (Char)((itemColumn - 1) % 26));
				String snapshotModeFileSink = "Solo " + planTitleOutput;
				MenuListNode snapshotModeItem = ConditionServiceLineContext.RegisterTextFile(snapshotModeFileSink + " Default Feed Point");
				snapshotModeItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", "MainSoloFeedNone", AssignerRegularity.Solo, itemColumn, 0, AssignerFunctionLocation.AddressLoop, false, snapshotModeFileSink)));
				snapshotModeItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Pre Fader", "MainSoloFeedPreFader", AssignerRegularity.Solo, itemColumn, 0, AssignerFunctionLocation.AddressLoop, false, snapshotModeFileSink)));
				snapshotModeItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Post All", "MainSoloFeedPostAll", AssignerRegularity.Solo, itemColumn, 0, AssignerFunctionLocation.AddressLoop, false, snapshotModeFileSink)));
				snapshotModeItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Toggle Pre/Post", "MainSoloFeedTogglePostAll", AssignerRegularity.Solo, itemColumn, 0, AssignerFunctionLocation.AddressLoop, false, snapshotModeFileSink)));
				planMenuItem.AddChild(snapshotModeItem);
			}
			solverMenuItem.AddChild(planMenuItem);

			// Holds the four global focus and lock modes and, further down, the nested Path Label
			// LCD branch.
			MenuListNode snapshotModeInput = ConditionServiceLineContext.RegisterTextFile("Tile Setup");
			snapshotModeInput.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Screen Follow Select", "ScreenFollowSelectMode", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));
			snapshotModeInput.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Link Channel Control Tile", "FocusLockMode", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));
			snapshotModeInput.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Query To Focus Fader", "ShowQueryOnFocusFader", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));
			snapshotModeInput.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Lock To User Keys", "KeypadLockMode", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));

			MenuListNode lcdItem = ConditionServiceLineContext.RegisterTextFile("Path Label LCD");
			lcdItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Info", "LcdShowTypeInfoSwitch", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));
			lcdItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Show Solo", "LcdShowTypeSoloSwitch", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));

			snapshotModeInput.AddChild(lcdItem);
			solverMenuItem.AddChild(snapshotModeInput);

			// Channel View Options appears only on consoles with a KVM card.
			if (Options.Options.HasKvmCard)
			{
				MenuListNode channelViewItem = ConditionServiceLineContext.RegisterTextFile("Channel View Options");
				channelViewItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Anchor Channel View", "AnchorChannelViewFunction", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));

				solverMenuItem.AddChild(channelViewItem);
			}

			MenuListNode followSetupItem = ConditionServiceLineContext.RegisterTextFile("Follow Setup");
			followSetupItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Follow Mode On/Off", "SwitchFollowingActive", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.ExternalScreen)));

			solverMenuItem.AddChild(followSetupItem);
			
			MenuListNode timeoutMenuItem = ConditionServiceLineContext.RegisterTextFile("External Screen");
			// Live-family consoles use a different function name for the same Overview label; the
			// Automation item below follows the same rule.
			timeoutMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Overview", Options.Options.IsLiveFamily ? "SelectOverview" : "SelectOverviewScreen", AssignerRegularity.ExternalScreen, 0, 0, AssignerFunctionLocation.ExternalScreen)));
			timeoutMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Automation", Options.Options.IsLiveFamily ? "SelectAutomation" : "SelectAutomationScreen", AssignerRegularity.ExternalScreen, 0, 0, AssignerFunctionLocation.ExternalScreen)));
			solverMenuItem.AddChild(timeoutMenuItem);

			// Adds the node built by ActivityProviderLineContext.CloseServer, then the Surface
			// Lock item from containerPosition.
			solverMenuItem.AddChild(ActivityProviderLineContext.CloseServer());
			solverMenuItem.AddChild(IncreaseImage());
			
			MenuListNode effectsItem=ConditionServiceLineContext.RegisterTextFile("Effects");
			{
				MenuListNode effectsItem2 = ConditionServiceLineContext.RegisterTextFile("Tempo Link");
				// One Tap Tempo item per MatrixRand regular from Min to Max inclusive; for
				// example, Min 1 and Max 4 give Rack 1 to Rack 4.
				for (Int32 i = AssignerRegularityHelper.Min(AssignerRegularity.MatrixRand); i <= AssignerRegularityHelper.Max(AssignerRegularity.MatrixRand); ++i)
				{
					effectsItem2.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rack " + i + " Tap Tempo", "TapTempoFunction.TempoDelay", AssignerRegularity.MatrixRand, i, 0, AssignerFunctionLocation.ExternalScreen)));
				}
				effectsItem.AddChild(effectsItem2);

				if (Options.Options.HasLoudnessMeters)
				{
					MenuListNode loudnessMeterItem = ConditionServiceLineContext.RegisterTextFile("Loudness Meters");
					// Each entry pairs a display name with the function name it triggers, and all
					// three share the "Loudness Meters" caption.
					OutlineDesignerLineContext<string, string>[] lMeterGlobalApis = new[]
					{
						new OutlineDesignerLineContext<string, string>("Global Start", "LoudnessMeterGlobalStart"),
						new OutlineDesignerLineContext<string, string>("Global Stop", "LoudnessMeterGlobalStop"),
						new OutlineDesignerLineContext<string, String>("Global Reset", "LoudnessMeterGlobalReset.PressHold")
					};
					foreach (OutlineDesignerLineContext<string, String> lufsMeter in lMeterGlobalApis)
					{
						loudnessMeterItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(lufsMeter.DisplayName, lufsMeter.FnName, AssignerRegularity.ExternalScreen, captionMap: "Loudness Meters")));
					}
					effectsItem.AddChild(loudnessMeterItem);
				}

				// The Effects branch is attached whether or not the loudness meter sub-branch was
				// added.
				solverMenuItem.AddChild(effectsItem);
			}

			MenuListNode automationItem=ConditionServiceLineContext.RegisterTextFile("Automation");
			solverMenuItem.AddChild(automationItem);
			{
				// Reads a field that EditPartition replaces under a lock, taking the same lock. It
				// sees either the old branch or the new one, each complete.
				MenuListNode fireScene;
				lock (valuesList)
				{
					fireScene = lastAddress;
				}
				// Before EditPartition has run, no Fire Scene branch exists and only the two fixed
				// automation items are added.
				if (fireScene != null)
				{
					automationItem.AddChild(fireScene);
				}

				automationItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Scene Name", "RenameScene", AssignerRegularity.ExternalScreen, 0, 0, AssignerFunctionLocation.ExternalScreen)));
				automationItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Group Mode", "Cue Navigator Group Mode", AssignerRegularity.ExternalScreen)));
			}

			MenuListNode showfileItem = ConditionServiceLineContext.RegisterTextFile("Showfile");
			solverMenuItem.AddChild(showfileItem);
			{
				// Save comes from addressToken and is placed before Save As.
				showfileItem.AddChild(ToggleAssistant());
				showfileItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Save As", "ShowfileSaveAs", AssignerRegularity.ExternalScreen, 0, 0, AssignerFunctionLocation.ExternalScreen)));
			}

 			if (Options.Options.HasChannelNameOptionSetting)
			{
				MenuListNode channelNameItem = ConditionServiceLineContext.RegisterTextFile("Channel Name");
				solverMenuItem.AddChild(channelNameItem);

				// Walks the options in PriorityOrder, skips Undefined, and gives each item a
				// display name, a setting function name and the enum's description.
				foreach (ChannelNameOption channelNameOption in ChannelNameOptionHelper.PriorityOrder)
				{
					if (channelNameOption != ChannelNameOption.Undefined)
						channelNameItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ChannelNameOptionHelper.GetSoftKeyFunctionMenuItemName(channelNameOption), ChannelNameOptionHelper.GetSettingFunctionName(channelNameOption), AssignerRegularity.Global, description: EnumExtensions.ToDescription(channelNameOption))));
				}
			}
			
			if (Options.Options.HasMuteSafe)
			{
				solverMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Mute Safe", "AutoMuteSafe", AssignerRegularity.ExternalScreen)));
				solverMenuItem.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Temporary Auto Mute Safe", "TempAutoMuteSafe", AssignerRegularity.ExternalScreen)));
			}
			
			solverMenuItem.AddChild(PublishBookmark());

			if (Options.Options.HasSignalSwitchers)
			{
				solverMenuItem.AddChild(EditorSerializerLineContext.DisconnectActivity());
			}
			
			// The same branch serves either redundant DSP or a backup audio server.
			if (Options.Options.SupportsRedundantDsp || Options.Options.SupportsBackupAudioServer)
			{
				solverMenuItem.AddChild(LineLayoutLineContext.DisconnectActivity());
			}

			if (Options.Options.HasTalkbackGroups)
			{
				MenuListNode talkbackGroups = ConditionServiceLineContext.RegisterTextFile("Talkback Groups");

				foreach (Int32 group in AssignerRegularityHelper.AllRegulars(AssignerRegularity.TalkbackGroupIn))
				{
					String label = PathLabelsMonitor.GetPathLabel(AssignerRegularity.TalkbackGroupIn, group);
					// Falls back to a numbered name, for example "Group 3", when the monitor
					// returns no label for that group.
					label = label ?? String.Format("Group {0}", group);

					// Each group gets a momentary "TB IN" item that carries the group number and
					// uses the label as its caption.
					talkbackGroups.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + " IN", "Momentary.TalkbackGroupIn", AssignerRegularity.TalkbackGroupIn, group,
						0, AssignerFunctionLocation.AddressLoop, true, label, cueText: "TB IN")));
				}

				solverMenuItem.AddChild(talkbackGroups);
			}

			return solverMenuItem;
		}

		/// <summary>
		/// Builds the Surface Lock item from all four parts of containerPosition.
		/// </summary>
		private MenuListNode IncreaseImage()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(				
					"Surface Lock",
					containerPosition.Name,
					containerPosition.Regularity,
					containerPosition.Regular,
					containerPosition.Index,
					AssignerFunctionLocation.ExternalScreen
				));
		}

		/// <summary>
		/// Builds the Clear Query item from propStoreSet.
		/// </summary>
		private MenuListNode PublishBookmark()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(				
				"Clear Query",
				propStoreSet.Name,
				propStoreSet.Regularity,
				propStoreSet.Regular,
				propStoreSet.Index,
				AssignerFunctionLocation.ExternalScreen
				));
		}

		/// <summary>
		/// Builds the showfile Save item from addressToken.
		/// </summary>
		private MenuListNode ToggleAssistant()
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
				"Save",
				addressToken.Name,
				addressToken.Regularity,
				addressToken.Regular,
				addressToken.Index,
				AssignerFunctionLocation.ExternalScreen));
		}

		/// <summary>
		/// Builds the whole new branch while holding the lock and assigns it to lastAddress only at
		/// the end, so the previous branch stays in place until the new one is complete. An empty
		/// cue list stores a Fire Scene branch with no children. Cues are grouped into sub-branches
		/// of firstContainer items, and each cue item is titled "number:SceneName" and fires by its
		/// RoutingId.
		/// </summary>
		public void EditPartition(CueNavigatorValueEventArgs captionID)
		{
			lock (valuesList)
			{
				MenuListNode fireBranch = RegisterTextFile("Fire Scene");

				for (Int32 i = 0; i < captionID.CueList.Count; i += firstContainer)
				{
					// With 30 cues and i = 24: toLocation is 36, currentEntry is 25 and
					// lastConnector is 30, so the branch is labelled "25-36" but holds cues 25 to
					// 30.
					Int32 toLocation = (i + firstContainer);
					Int32 currentEntry = i + 1;
					Int32 lastConnector = (captionID.CueList.Count > toLocation ? toLocation : captionID.CueList.Count);

					MenuListNode gameMapRecord = RegisterTextFile(currentEntry + "-" + toLocation);

					// j counts from 1 for titles, so list access uses j - 1.
					for (Int32 j = currentEntry; j <= lastConnector; j++)
					{
						String tableVisual = captionID.CueList[j - 1].SceneName;

						String tableTitle=j + ":" + tableVisual;
						gameMapRecord.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
							tableTitle,
							"FireScene", AssignerRegularity.FireScene,
							captionID.CueList[j-1].RoutingId,
							0,
							AssignerFunctionLocation.ExternalScreen,
							false,
							tableVisual)));
					}
					fireBranch.AddChild(gameMapRecord);
				}

				// Replaces any earlier Fire Scene branch; the old one is no longer referenced by
				// this object.
				lastAddress = fireBranch;
			}
		}

		#endregion
	}
}
