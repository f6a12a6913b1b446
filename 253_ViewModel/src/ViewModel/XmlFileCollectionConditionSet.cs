/*
 * Builds the "Dynamic Automation" menu tree and caches one tree per EventMenuType.
 * UnregisterNetwork checks the cache under a lock and calls JoinIcon only on the first request for
 * a type, so later callers get the same node instance. JoinIcon assembles a "Global commands"
 * group, whose contents depend on whether the type is EventDestination, and a "Modes" group with
 * one submenu per automation block.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.MenuLists.MenuListsManager;
using System.Collections.Generic;

namespace ViewModel
{
    internal sealed class XmlFileCollectionConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Holds the built trees keyed by menu type; it is read and written only while holding
        /// queryToken.
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> nameHeader = new Dictionary<EventMenuType, MenuListNode>();
        private readonly object queryToken = new object();

        public XmlFileCollectionConditionSet()
        { }

        public MenuListNode  UnregisterNetwork (EventMenuType wrapperLength)
        {
            MenuListNode e;  

            // The build runs inside the lock, so two threads asking for the same type at once
            // cannot both build a tree and overwrite each other's entry.
            lock (queryToken)
            {
                if (!nameHeader.TryGetValue(wrapperLength, out e))
                {
                    e  = JoinIcon (wrapperLength);
                    nameHeader[wrapperLength] = e;
                }
            }

            return e;
        }

        /// <summary>
        /// Creates a new tree on every call; only the cache in UnregisterNetwork stops it from
        /// being rebuilt.
        /// </summary>
        private MenuListNode JoinIcon(EventMenuType wrapperLength)
        {
            MenuListNode  joinIcon  = FunctionCollectionConditionSet.AttachStub("Dynamic Automation");
            
            var token = "Automation";
            
            var throwable = FunctionCollectionConditionSet.AttachStub("Global commands");

            var autoEnable = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);

            throwable.AddChild(new FunctionMenuListNode (autoEnable));

            var autoglide = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);

            throwable.AddChild(new FunctionMenuListNode (autoglide));
           
            // EventDestination menus get five extra global commands between Autoglide and Write on
            // Touch, giving eight items instead of three.
            if (wrapperLength == EventMenuType.EventDestination)
            {
                var globalCommand2 = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);
                
                throwable.AddChild(new FunctionMenuListNode (globalCommand2));
                
                var globalCommand3 = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);
                
                throwable.AddChild(new FunctionMenuListNode (globalCommand3));
                
                var globalCommand4 = new SoftKeyFunctionMenuItem("Store Mix" , "StoreMix", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);
                
                throwable.AddChild(new FunctionMenuListNode (globalCommand4));
                
                var globalCommand5 = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);  
                
                throwable.AddChild(new FunctionMenuListNode (globalCommand5));
                
                var globalCommand6 = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);
                
                throwable.AddChild(new FunctionMenuListNode (globalCommand6));
            }
            
            var globalCommand = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, token);
            
            throwable.AddChild(new FunctionMenuListNode (globalCommand));
            
            // Global commands is attached before Modes, so it is the root's first child.
            joinIcon.AddChild(throwable);

            var conflicted = FunctionCollectionConditionSet.AttachStub("Modes");

            // Eight blocks, each with six modes plus Snap/Rollback, yield 56 function items under
            // Modes, seven in each block submenu.
            var conflictedArray = new AutoBlock[] { AutoBlock.Chans, AutoBlock.Faders, AutoBlock.Filter, AutoBlock.GEQ, AutoBlock.Gain, AutoBlock.Pan, AutoBlock.Status, AutoBlock.TEQ };

            var automationModeValues = new AutomationMode[] { AutomationMode.Adjust, AutomationMode.Off, AutomationMode.On, AutomationMode.Read, AutomationMode.Touch, AutomationMode.Write };

            foreach (var conflictedValue in conflictedArray)
            { 
                var keyValues = conflictedValue.ToDescription();
            
                var keyValue = FunctionCollectionConditionSet.AttachStub(keyValues);

                // Label prefix made of "Automation: ", the block description and a space; each
                // item then appends its mode description.
                var entryArray = token + ": " + keyValues + " ";
            
                foreach (var entryValue in automationModeValues)
                {
                    // The identifier uses enum names rather than descriptions, so Faders with
                    // Touch gives "AutomationModeFaders.Touch". Here null goes where the global
                    // commands pass token, and the prefixed label goes in the last argument.
                    var entryType = new SoftKeyFunctionMenuItem (entryValue.ToDescription(), "AutomationMode" + conflictedValue + "." + entryValue, AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, entryArray + entryValue.ToDescription() );
                    
                    keyValue.AddChild(new FunctionMenuListNode(entryType));
                }

                // Snap/Rollback is not an AutomationMode value, so it is added after the loop
                // using the same identifier and label pattern.
                var snapRollbackMenu = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + conflictedValue + ".Snap/Rollback", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OverrideOnly, false, null, null, entryArray + "Snap/Rollback");
                
                keyValue.AddChild(new FunctionMenuListNode(snapRollbackMenu));
                
                conflicted.AddChild(keyValue);
            }
            
            joinIcon.AddChild(conflicted);

            return joinIcon;
        }
    }
}
