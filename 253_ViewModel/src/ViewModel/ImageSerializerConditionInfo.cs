/*
 * Sets the number of effect racks and slots per rack from the product family. FormatCommand turns
 * these into an "FX Slot Select" menu with one node per effect rack and one item per slot. Slot
 * items are numbered so that slots are interleaved across the racks rather than grouped by rack.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class ImageSerializerConditionInfo : SelectionEventArgsConditionInfo
    {
        private int activeNames;

        private int filterMap;

        /// <summary>
        /// The sizes are fixed here, at construction time.
        /// </summary>
        public ImageSerializerConditionInfo()
        {
            RemoveLine();
        }

        public int NRacks
        {
            get { return activeNames; }
            private set { activeNames = value; }
        }

        public int NSlotsPerRack
        {
            get { return filterMap; }
            private set { filterMap = value; }
        }

        /// <summary>
        /// If neither family flag is set, both sizes stay 0 and every rack node is left empty. If
        /// both are set, the Broadcast values win because they are assigned last.
        /// </summary>
        private void RemoveLine()
        {
            if (Options.Options.IsLiveFamily)
            {
                NRacks = 6;
                NSlotsPerRack = 16;
            }
            if (Options.Options.IsBroadcastFamily)
            {
                NRacks = 8;
                NSlotsPerRack = 12;
            }
        }

        public MenuListNode FormatCommand()
        {
            MenuListNode d = UnregisterRegistry("FX Slot Select");
            // The rack range comes from the EffectRack regularity, not from NRacks.
            for (int e = AssignerRegularity.EffectRack.Min(); e <= AssignerRegularity.EffectRack.Max(); e++)
            {
                MenuListNode i = UnregisterRegistry("Rack " + e);

                for (int n = 1; n <= NSlotsPerRack; n++)
                {
                    // Global slot number. In the Live family (6 racks), rack 2 slot 3 gives 2 + 6
                    // × 2 = 14.
                    int o = e + (NRacks * (n - 1));
                    i.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + n,
                                                                                    "GoToEffectRacksAndSelectSlot",
                                                                                    AssignerRegularity.EffectSlot, o,
                                                                                    0,
                                                                                    AssignerFunctionLocation.Touchscreen,
                                                                                    false, "Rack " + e)));
                }

                d.AddChild(i);
            }

            return d;
        }
    }
}
