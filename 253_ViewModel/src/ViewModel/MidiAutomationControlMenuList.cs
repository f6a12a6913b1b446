/*
 * Builds automation soft-key menu trees and keeps one per event menu type.
 * AutomationControlMenuBranch checks the cache under a lock and calls ResolveLine only the first
 * time a type is requested. Every later call for that type returns the same node, so any change
 * made to it is seen by all later callers. Each tree holds a "Global commands" branch and a
 * "Modes" branch. The "Modes" branch has one submenu per automation block, and each submenu lists
 * the block's modes plus Snap/Rollback.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    sealed class MidiAutomationControlMenuList : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Maps each event menu type to its built tree; it is read and written only while idLength
        /// is held.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> firstUserData = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        /// <summary>
        /// Lock object that keeps lookup and insert into firstUserData as one step, since a
        /// Dictionary is not safe for concurrent writes.
        /// </summary>
        private readonly object idLength = new object();

        public MidiAutomationControlMenuList()
        {
        }

        /// <summary>
        /// The tree is built while the lock is held, so two threads asking for the same type at
        /// once still build it only once; the cost is that a build for one type blocks lookups for
        /// every type.
        /// </summary>
        public MenuListNode AutomationControlMenuBranch(MenuListsManager.EventMenuType outputID)
        {
            MenuListNode e;
            lock (idLength)
            {
                if (!firstUserData.TryGetValue(outputID, out e))
                {
                    e = ResolveLine(outputID);
                    firstUserData[outputID] = e;
                }
            }
            return e;
        }

        private MenuListNode ResolveLine(MenuListsManager.EventMenuType outputID)
        {
            MenuListNode automationMenu = IncreaseAssembly("Dynamic Automation");
            const string listID = "Automation";

            // Every global command is per-console, runs on the audio server and carries listID,
            // the "Automation" string.
            MenuListNode globalAutomation = IncreaseAssembly("Global commands");
            var autoEnable = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
            globalAutomation.AddChild(new FunctionMenuListNode(autoEnable));
            var autoGlide = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
            globalAutomation.AddChild(new FunctionMenuListNode(autoGlide));
            // Only destination menus get New Mix, All Replay, Store Mix and the section start
            // commands; Write on Touch is added after this block for every type, so it is always
            // the last global item.
            if (outputID == MenuListsManager.EventMenuType.EventDestination)
            {
                var newMix = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
                globalAutomation.AddChild(new FunctionMenuListNode(newMix));
                var allReplay = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
                globalAutomation.AddChild(new FunctionMenuListNode(allReplay));
                var storeMix = new SoftKeyFunctionMenuItem("Store Mix", "StoreMix", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
                globalAutomation.AddChild(new FunctionMenuListNode(storeMix));
                var setSectionStart = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
                globalAutomation.AddChild(new FunctionMenuListNode(setSectionStart));
                var clearSectionStart = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
                globalAutomation.AddChild(new FunctionMenuListNode(clearSectionStart));
            }
            var autoWriteOnTouch = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, listID);
            globalAutomation.AddChild(new FunctionMenuListNode(autoWriteOnTouch));
            automationMenu.AddChild(globalAutomation);

            MenuListNode automationMenus = IncreaseAssembly("Modes");

            // There are 8 blocks and 6 modes; with Snap/Rollback added, each block submenu has 7
            // items, giving 56 items under Modes.
            AutoBlock[] lines = new[] { AutoBlock.Fader, AutoBlock.Balance, AutoBlock.Edge, AutoBlock.Pan, AutoBlock.Divergence, AutoBlock.Mute, AutoBlock.Dynamics, AutoBlock.Surround };
            AutomationMode[] states = new[] { AutomationMode.Safe, AutomationMode.MixFill, AutomationMode.Snap, AutomationMode.MixEnd, AutomationMode.Rollback, AutomationMode.SectionFill };
            foreach (AutoBlock line in lines)
            {
                string lineName = line.ToDescription();
                MenuListNode automationMenu2 = IncreaseAssembly(lineName);
                // Prefix for each item's long text, "Automation: " plus the block description plus
                // a space; the mode description is added to it for each item.
                string p = listID + ": " + lineName + " ";
                foreach (AutomationMode state in states)
                {
                    // The function id uses the enum names, for example "AutomationModeFader.Safe",
                    // while the labels and long text use ToDescription.
                    SoftKeyFunctionMenuItem automationMenuItem = new SoftKeyFunctionMenuItem(state.ToDescription(), "AutomationMode" + line + "." + state, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, null, null, p + state.ToDescription());
                    automationMenu2.AddChild(new FunctionMenuListNode(automationMenuItem));
                }
                // Snap/Rollback is not in states, so it is added by hand after the six modes, with
                // an id such as "AutomationModeFader.Snap/Rollback".
                SoftKeyFunctionMenuItem snapRollbackItem = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + line + ".Snap/Rollback", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false, null, null, p + "Snap/Rollback");
                automationMenu2.AddChild(new FunctionMenuListNode(snapRollbackItem));
                automationMenus.AddChild(automationMenu2);
            }
            automationMenu.AddChild(automationMenus);
            return automationMenu;
        }
    }

}
