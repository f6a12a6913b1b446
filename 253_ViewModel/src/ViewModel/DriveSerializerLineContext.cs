/*
 * Builds an "FX Slot Select" menu with one child per effects rack and one slot item per rack slot.
 * The constructor sets the rack and slot counts from the product family. Each item's EffectsSlot
 * regular is computed from the rack and slot numbers, so the slots of one rack are interleaved
 * across the numbering.
 */
using PRIRORA.NetworkTypes; // AssignerFunctionLocation, AssignerRegularity
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs; // SoftKeyFunctionMenuItem
using UIFramework = PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Creates the FX slot select menu
    /// </summary>
    class DriveSerializerLineContext : ConditionServiceLineContext
    {
        private int variableToken = 0;
        private int variable = 0;

        public DriveSerializerLineContext()
        {
            ChangeTemplate();
        }

        public int NRacks
        {
            get { return variableToken; }
            private set { variableToken = value; }
        }

        public int NSlotsPerRack
        {
            get { return variable; }
            private set { variable = value; }
        }
        /// <summary>
        /// Applies the Live values, then the Broadcast values. If both flags are set, Broadcast
        /// wins. If neither is set, both counts stay 0, and PrintProject produces empty rack nodes.
        /// </summary>
        private void ChangeTemplate()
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

        public UIFramework.MenuListNode PrintProject()
        {
            UIFramework.MenuListNode node = RegisterTextFile("FX Slot Select");


            for (int rackLp = AssignerRegularityHelper.Min(AssignerRegularity.EffectsRack); rackLp <= AssignerRegularityHelper.Max(AssignerRegularity.EffectsRack); ++rackLp)
            {
                UIFramework.MenuListNode rackChildNode = RegisterTextFile("Rack " + rackLp);

                // Slots are numbered from 1 to NSlotsPerRack inclusive.
                for (int slotLp = 1; slotLp <= NSlotsPerRack; ++slotLp)
                {
                    // The regular counts across racks first. With the Live counts (6 racks), rack
                    // 2 slot 3 gives 2 + 6 × 2 = 14. With the Broadcast counts (8 racks), the same
                    // slot gives 2 + 8 × 2 = 18.
                    int regular = (rackLp + (NRacks * (slotLp - 1)));
                    rackChildNode.AddChild(new UIFramework.FunctionMenuListNode(
                        new SoftKeyFunctionMenuItem("Slot "+slotLp, "GoToEffectRacksAndSelectSlot", AssignerRegularity.EffectsSlot,
                        regular, 0 ,AssignerFunctionLocation.ButtonSectionSetting, parentPath:"Rack " + rackLp)));
                }

                node.AddChild(rackChildNode);
            }

            return node;
        }
        
    }
}
