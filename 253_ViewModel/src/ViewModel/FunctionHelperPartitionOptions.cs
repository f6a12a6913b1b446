/*
 * Builds the "Dynamic Automation" menu tree from two submenus: "Global commands", with nine global
 * functions, and "Modes", with one node per automation block. Each block node lists one item per
 * automation mode plus a Snap/Rollback item, and each item's function name is composed from the
 * block and the mode. Every call to FreeReference builds the tree anew and returns it without
 * storing it.
 */
using System;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class FunctionHelperPartitionOptions : FileAttributePartitionOptions
    {
        public FunctionHelperPartitionOptions()
            : base()
        {
        }

        /// <summary>
        /// Returns the root after Global commands and then Modes have been added to it.
        /// </summary>
        internal MenuListNode FreeReference()
        {
            MenuListNode dynamicAutomationMenuItem = DisposeAssembly( "Dynamic Automation" );

            // Global Commands
            MenuListNode globalCommandsSubMenuItem = DisposeAssembly( "Global commands" );

            // Most global items use the three-argument constructor; only Store Mix and Store Mix
            // As below pass explicit zeros and a location.
            SoftKeyFunctionMenuItem autoEnableFuncMenuItem = new SoftKeyFunctionMenuItem( "Auto Enable", "PressHold.AutomationEnable", AssignerRegularity.GlobalRegular );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( autoEnableFuncMenuItem ) );

            SoftKeyFunctionMenuItem newMixFuncMenuItem = new SoftKeyFunctionMenuItem( "New Mix", "PressHold.AutomationNewMix", AssignerRegularity.GlobalRegular );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( newMixFuncMenuItem ) );

            SoftKeyFunctionMenuItem autoglideFuncMenuItem = new SoftKeyFunctionMenuItem( "Autoglide", "AutoglideEnabled", AssignerRegularity.GlobalRegular );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( autoglideFuncMenuItem ) );

            SoftKeyFunctionMenuItem allReplayFuncMenuItem = new SoftKeyFunctionMenuItem( "All Replay", "AllReplay", AssignerRegularity.GlobalRegular );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( allReplayFuncMenuItem ) );

            // Store Mix and Store Mix As are limited to soft keys, unlike the mode items below,
            // which are hard-key only.
            SoftKeyFunctionMenuItem storeMixFuncMenuItem = new SoftKeyFunctionMenuItem( "Store Mix", "StoreMixSwitch", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.SoftKeyOnly );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( storeMixFuncMenuItem ) );

            SoftKeyFunctionMenuItem storeMixAsFuncMenuItem = new SoftKeyFunctionMenuItem( "Store Mix As", "MixPassStoreAs", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.SoftKeyOnly );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( storeMixAsFuncMenuItem ) );

            SoftKeyFunctionMenuItem setSectionStartFuncMenuItem = new SoftKeyFunctionMenuItem( "Set Section Start", "SetSectionStart", AssignerRegularity.GlobalRegular );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( setSectionStartFuncMenuItem ) );

            SoftKeyFunctionMenuItem clearSectionStartFuncMenuItem = new SoftKeyFunctionMenuItem( "Clear Section Start", "ClearSectionStart", AssignerRegularity.GlobalRegular );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( clearSectionStartFuncMenuItem ) );

            SoftKeyFunctionMenuItem writeOnTouchFuncMenuItem = new SoftKeyFunctionMenuItem( "Write on Touch", "WriteOnTouch", AssignerRegularity.GlobalRegular );
            globalCommandsSubMenuItem.AddChild( new FunctionMenuListNode( writeOnTouchFuncMenuItem ) );

            dynamicAutomationMenuItem.AddChild( globalCommandsSubMenuItem );

            // Mode Submenus
            MenuListNode modesMenuItem = DisposeAssembly( "Modes" );

            // Eight blocks times six modes, plus one Snap/Rollback item per block, gives 56
            // function items under Modes.
            AutoBlock[] autoBlockValues = { AutoBlock.VCA, AutoBlock.MUTE, AutoBlock.FADER, AutoBlock.PAN, AutoBlock.ON, AutoBlock.AUX, AutoBlock.PRE_POST_XMIT, AutoBlock.FX_SEND };
            AutomationMode[] automationValues = { AutomationMode.NO_AUTOMATION, AutomationMode.SNAPSHOT, AutomationMode.LOAD, AutomationMode.WRITE_PASS_1, AutomationMode.TRIM, AutomationMode.WRITE_PASS };

            foreach ( AutoBlock ab in autoBlockValues )
            {
                // The block description names the block's node and is passed as the trailing label
                // of every item beneath it.
                String abDescription = ab.ToDescription();
                MenuListNode abNode = DisposeAssembly( abDescription );
                String abDescriptionCopy = abDescription;

                foreach ( AutomationMode am in automationValues )
                {
                    // The function name joins "AutomationMode", the block's ToString text, a dot
                    // and the mode's ToString text; if ToString returns the member names, VCA with
                    // SNAPSHOT gives "AutomationModeVCA.SNAPSHOT".
                    SoftKeyFunctionMenuItem abActionItem = new SoftKeyFunctionMenuItem( am.ToDescription(), "AutomationMode" + ab.ToString()
                    + "." + am.ToString(), AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.HardKeyOnly, false, abDescriptionCopy );
                    abNode.AddChild( new FunctionMenuListNode( abActionItem ) );
                }

                // Snap/Rollback is added after the six modes and uses the literal suffix
                // ".Snap/Rollback" rather than a mode value.
                SoftKeyFunctionMenuItem abSnapItem = new SoftKeyFunctionMenuItem( "Snap/Rollback", "AutomationMode" + ab.ToString()
                + ".Snap/Rollback", AssignerRegularity.GlobalRegular, 0, 0, AssignerFunctionLocation.HardKeyOnly, false, abDescriptionCopy );
                abNode.AddChild( new FunctionMenuListNode( abSnapItem ) );

                modesMenuItem.AddChild( abNode );
            }

            dynamicAutomationMenuItem.AddChild( modesMenuItem );

            return dynamicAutomationMenuItem;
        }
    }
}
