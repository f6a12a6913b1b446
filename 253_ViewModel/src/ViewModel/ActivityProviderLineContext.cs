/*
 * Builds the "Rehearse Mode" soft-key menu tree from two option flags. CloseServer creates the
 * root node and, for each flag, adds a block of items. One block is a global item followed by one
 * item per recorder slot; the other is a global enable item followed by four group items. Slot
 * items come from DetachFile, which turns a slot number into its title and passes it to FindFile
 * to build the item with the shared slot symbol. All items use the same regularity and function
 * location constants.
 */
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using Options;

namespace ViewModel
{
    /// <summary>
    /// Setup the panel with the F1..F12 soft keys
    /// </summary>
    internal sealed class ActivityProviderLineContext : ConditionServiceLineContext
    {
        /// <summary>
        /// Count of recorder slots; Enumerable.Range(1, parentData) yields slot numbers 1 through
        /// 8.
        /// </summary>
        const int parentData = 8;
        const AssignerRegularity addressMap = AssignerRegularity.Miscellaneous;
        const AssignerFunctionLocation queryList = AssignerFunctionLocation.SelectionPanel;
        /// <summary>
        /// Single symbol shared by every slot item, so slots are told apart only by the number
        /// FindFile passes as rootLog.
        /// </summary>
        const string optionsPosition = "RecorderSlotRehearseEngaged";

        public ActivityProviderLineContext() : base(){}

        
        /// <summary>
        /// Defines the menu item for the f1..f12 soft key panel
        /// </summary>
        /// <returns></returns>
        public static MenuListNode CloseServer()
        {
            var menu = RegisterTextFile("Rehearse Mode");

            // The two option blocks are independent: with both flags off the returned menu has no
            // children, and with both on the rehearse slots come before the group enables.
            if (Options.Options.HasPerRecorderRehearseMode)
            {
                var globalTitle = new SoftKeyFunctionMenuItem("Global", "PressHold.GlobalRehearseMode", addressMap, 0, 0, queryList, false, null, null, null);
                menu.AddChild(new FunctionMenuListNode(globalTitle));

                var rehearseElements = Enumerable.Range(1, parentData).Select(DetachFile);
                foreach (SoftKeyFunctionMenuItem act in rehearseElements)
                {
                    menu.AddChild(new FunctionMenuListNode(act));
                }
            }

            if (Options.Options.HasGlobalRecordReturnInSwitching)
            {
                var globalEnableTitle = new SoftKeyFunctionMenuItem("Global Reh Enabled", "PressHold.RehearseMode", addressMap, 0, 0, queryList, false, null, null, null);
                menu.AddChild(new FunctionMenuListNode(globalEnableTitle));

                // Group numbers run from 1 to 4 inclusive; group 2, for example, gives the title
                // "Reh Group 2 Enabled" and the symbol "PressHold.RehearseGroup2".
                for (var group = 1; group <= 4; group++)
                {
                    var title = string.Format("Reh Group {0} Enabled",group);
                    var symbol = string.Format("PressHold.RehearseGroup{0}", group);
                    var rehearseEnableItem = new SoftKeyFunctionMenuItem(title, symbol, addressMap, 0, 0, queryList, false, null, null, null);
                    menu.AddChild(new FunctionMenuListNode(rehearseEnableItem));
                }
            }

            return menu;
        }

        /// <summary>
        /// Setup the menu for a F slot
        /// </summary>
        /// <param name="chan"></param>
        /// <returns></returns>
        private static SoftKeyFunctionMenuItem DetachFile(int chan)
        {
            // Invariant culture keeps the title as plain digits whatever the current locale, so
            // slot 3 becomes "3".
            string fTitle = chan.ToString(CultureInfo.InvariantCulture);

            return FindFile(fTitle, optionsPosition, chan);
        }

        /// <summary>
        /// The F..12 keys for the Master Fader section And HUD screens
        /// </summary>
        /// <param name="captionID"></param>
        /// <param name="firstAddress"></param>
        /// <param name="rootLog"></param>
        /// <returns></returns>
        private static SoftKeyFunctionMenuItem FindFile(string captionID, string firstAddress, int rootLog = 0)
        {
            // Same argument pattern as the global items, except that the slot number goes in the
            // fifth position; with the default rootLog of 0 the arguments after the title and
            // symbol match a global item.
            return new SoftKeyFunctionMenuItem(captionID, firstAddress, addressMap, 0, rootLog, queryList, false, null, null, null);
        }
    }
}
