/*
 * Builds and caches one "Console Functions" menu per event menu type, created on first request
 * under a lock. Each build walks every GlobalControl regular and, on each pass, appends
 * option-dependent rehearse and automation items, a mute group master list, a solo setup submenu
 * and a signal switcher submenu. The Tempo Link and Loudness Meters submenus are added on the
 * first pass only.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

using PRIRORA.UIFramework;

using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal sealed class PathStackConditionSet : FunctionCollectionConditionSet
	{
		private readonly object syncObjectLock = new Object();
		/// <summary>
		/// Cache of built menus; an entry is stored before its menu is filled, so it is complete
		/// only once BuildConsoleFunctions returns.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> eventMenus = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();

		/// <summary>
		/// Holding the lock across the build keeps two callers asking for the same type from
		/// building twice. Later calls return the cached node, so later option values are not
		/// picked up.
		/// </summary>
		public MenuListNode FindToolbox(MenuListsManager.EventMenuType eventMenuType)
		{
			lock (syncObjectLock)
			{
				if (!eventMenus.ContainsKey(eventMenuType))
				{
					BuildConsoleFunctions(eventMenuType);
				}
				return eventMenus[eventMenuType];
			}
		}

		/// <summary>
		/// Builds an "Automation" submenu of four cue navigator items, all bound to the given
		/// GlobalControl regular and labelled with eventName.
		/// </summary>
		private MenuListNode BuildCueNavigatorFunctions(string eventName, int regular)
		{
			MenuListNode groupFunctions = AttachStub("Automation");
			SoftKeyFunctionMenuItem fireCue = new SoftKeyFunctionMenuItem("Fire Cue", "Cue Navigator Fire", AssignerRegularity.GlobalControl, regular, 0, AssignerFunctionLocation.EventorAssignerDialog, false, eventName);
			groupFunctions.AddChild(new FunctionMenuListNode(fireCue));
			SoftKeyFunctionMenuItem fireNext = new SoftKeyFunctionMenuItem("Fire Next", "Cue Navigator Fire Next", AssignerRegularity.GlobalControl, regular, 0, AssignerFunctionLocation.EventorAssignerDialog, false, eventName);
			groupFunctions.AddChild(new FunctionMenuListNode(fireNext));
			SoftKeyFunctionMenuItem firePrev = new SoftKeyFunctionMenuItem("Fire Prev", "Cue Navigator Fire Prev", AssignerRegularity.GlobalControl, regular, 0, AssignerFunctionLocation.EventorAssignerDialog, false, eventName);
			groupFunctions.AddChild(new FunctionMenuListNode(firePrev));
			SoftKeyFunctionMenuItem undoFire = new SoftKeyFunctionMenuItem("Undo Fire", "Cue Navigator Undo Fire", AssignerRegularity.GlobalControl, regular, 0, AssignerFunctionLocation.EventorAssignerDialog, false, eventName);
			groupFunctions.AddChild(new FunctionMenuListNode(undoFire));
			return groupFunctions;
		}

		private void BuildConsoleFunctions(MenuListsManager.EventMenuType eventMenuType)
		{
			// Repeats the cache check so a direct call cannot replace an existing menu.
			if (!eventMenus.ContainsKey(eventMenuType))
			{
				MenuListNode consoleFunctions = AttachStub("Console Functions");
				eventMenus[eventMenuType] = consoleFunctions;

				// Every section below but Tempo Link and Loudness Meters is added once per
				// GlobalControl regular, so with N regulars the menu holds N copies of each of
				// those submenus in regular order.
				IEnumerable<int> regulars = AssignerRegularityHelper.AllRegulars(AssignerRegularity.GlobalControl);

				// firstRegular gates the shared submenus; if AllRegulars yields nothing, the menu
				// stays an empty Console Functions node.
				bool firstRegular = true;
				foreach (int regular in regulars)
				{
					bool addSharedMenus = firstRegular;
					firstRegular = false;
					// Every item in this pass is labelled with this name, some with a suffix such
					// as ": Rehearse" or ": MG3".
					string eventName = "Console";
					// The two rehearse options are independent, so both a single Rehearse Mode
					// item and a Rehearse Mode submenu can appear.
					if (Options.Options.HasPerRecorderRehearseMode)
					{
						SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode", AssignerRegularity.GlobalControl, regular, 0, AssignerFunctionLocation.EventorAssignerDialog, false, backstopString: eventName + ": Rehearse");
						consoleFunctions.AddChild(new FunctionMenuListNode(item));
					}
					if (Options.Options.HasGlobalRecordReturnInSwitching)
					{
						MenuListNode rehearseMenu = AttachStub("Rehearse Mode");
						// Each pair gives the displayed name first and the assigner function name
						// second, as read through DisplayName and FnName below.
						foreach (ProcessTypeConditionSet<string, string> entry in new ProcessTypeConditionSet<string, string>[] { new ProcessTypeConditionSet<string, string>("Global Reh Enabled", "RehearseMode"), new ProcessTypeConditionSet<string, string>("Reh Group 1 Enabled", "Group1RehearseMode"), new ProcessTypeConditionSet<string, string>("Reh Group 2 Enabled", "Group2RehearseMode"), new ProcessTypeConditionSet<string, string>("Reh Group 3 Enabled", "Group3RehearseMode"), new ProcessTypeConditionSet<string, string>("Reh Group 4 Enabled", "Group4RehearseMode") })
						{
							rehearseMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(entry.DisplayName, entry.FnName, AssignerRegularity.GlobalControl, regular, 0, AssignerFunctionLocation.EventorAssignerDialog, false, eventName)));
						}
						consoleFunctions.AddChild(rehearseMenu);
					}
					if (Options.Options.HasProductionAutomation)
					{
						SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Production Auto Enable", "ProductionAutomationEnable", AssignerRegularity.GlobalControl, regular, 0, AssignerFunctionLocation.EventorAssignerDialog, false, eventName);
						consoleFunctions.AddChild(new FunctionMenuListNode(item));
					}

					MenuListNode muteGroupMasters = AttachStub("Mute Group Masters");
					// Visible display numbers are mapped to mute group regulars, and each item
					// targets the loop's GlobalControl regular with the mute group regular passed
					// as the value after it. A display number missing from the map throws
					// KeyNotFoundException.
					Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MgMaster);
					foreach (int displayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MgMaster))
					{
						int mgRegular = displayToRegular[displayNumber];
						// For display number 3 this gives "MG Master 3" and the backstop text
						// "Console: MG3".
						SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("MG Master " + displayNumber, "MuteGroupingMasterSwitch", AssignerRegularity.GlobalControl, regular, mgRegular, AssignerFunctionLocation.EventorAssignerDialog, false, backstopString: eventName + ": MG" + displayNumber);
						muteGroupMasters.AddChild(new FunctionMenuListNode(item));
					}
					consoleFunctions.AddChild(muteGroupMasters);

					// Tempo Link appears only in EventDestination menus and holds one Tap Tempo
					// item per effects rack from Min to Max. Each item targets the rack's own
					// iFX56ST regular rather than the loop's regular.
					if (addSharedMenus && eventMenuType == MenuListsManager.EventMenuType.EventDestination)
					{
						MenuListNode tempoLink = AttachStub("Tempo Link");
						for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.iFX56ST); rack <= AssignerRegularityHelper.Max(AssignerRegularity.iFX56ST); rack++)
						{
							SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Rack " + rack + " Tap Tempo", "TempoDelay.TapTempo", AssignerRegularity.iFX56ST, rack, 0, AssignerFunctionLocation.EventorAssignerDialog, false, eventName);
							tempoLink.AddChild(new FunctionMenuListNode(item));
						}
						consoleFunctions.AddChild(tempoLink);
					}

					// Loudness Meters depends on the option alone, not on the menu type.
					if (addSharedMenus && Options.Options.HasLoudnessMeters)
					{
						MenuListNode loudnessMeters = AttachStub("Loudness Meters");
						foreach (ProcessTypeConditionSet<string, string> entry in new ProcessTypeConditionSet<string, string>[] { new ProcessTypeConditionSet<string, string>("Global Start", "LoudnessMeterGlobalStart"), new ProcessTypeConditionSet<string, string>("Global Stop", "LoudnessMeterGlobalStop"), new ProcessTypeConditionSet<string, string>("Global Reset", "LoudnessMeterGlobalReset") })
						{
							// Loudness items always pass 0 for the regular, so they are added on
							// the first loop pass only.
							loudnessMeters.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(entry.DisplayName, entry.FnName, AssignerRegularity.GlobalControl, 0, 0, AssignerFunctionLocation.EventorAssignerDialog, false, "Loudness Meters")));
						}
						consoleFunctions.AddChild(loudnessMeters);
					}

					MenuListNode soloSetup = AttachStub("Solo Setup");
					// Solo entries carry their own regularity and regular: the additive entries
					// use 1 and 2 on the left and right solo regularities, and the others use
					// GlobalControl regular 0, so none of them follow the loop's regular.
					foreach (MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation> entry in new MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation>[] { new MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation>("SIP", "SoloInPlaceEnable", AssignerRegularity.GlobalControl, 0, AssignerFunctionLocation.EventorAssignerDialog), new MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive AFL 1", "AdditiveSolo", AssignerRegularity.AdditiveSoloLeft, 1, AssignerFunctionLocation.EventorAssignerDialog), new MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive PFL 1", "AdditiveSolo", AssignerRegularity.AdditiveSoloRight, 1, AssignerFunctionLocation.EventorAssignerDialog), new MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive AFL 2", "AdditiveSolo", AssignerRegularity.AdditiveSoloLeft, 2, AssignerFunctionLocation.EventorAssignerDialog), new MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Additive PFL 2", "AdditiveSolo", AssignerRegularity.AdditiveSoloRight, 2, AssignerFunctionLocation.EventorAssignerDialog), new MethodHelperConditionSet<string, string, AssignerRegularity, int, AssignerFunctionLocation>("Backstop PFL Enable", "BackstopPflEnable", AssignerRegularity.GlobalControl, 0, AssignerFunctionLocation.EventorAssignerDialog) })
					{
						soloSetup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(entry.DisplayName, entry.FnName, entry.Regularity, entry.Regular, 0, entry.FunctionLocation, false, "Solo Setup")));
					}
					consoleFunctions.AddChild(soloSetup);

					// The switcher submenu comes from BookmarkCollectionConditionSet and is added
					// on every pass for the same menu type.
					if (Options.Options.HasSignalSwitchers)
					{
						consoleFunctions.AddChild(BookmarkCollectionConditionSet.ExtractDockingPane(eventMenuType));
					}
				}
			}
		}
	}
}
