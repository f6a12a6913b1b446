/*
 * Builds a fresh "FX Slot Select" menu tree on each call, with one node per effects rack and one
 * GoToEffectRacksAndSelectSlot item per slot under it. The rack and slot counts are fixed from the
 * Options family flags at construction.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Generates the console menu tree to access effect slots.
    /// </summary>
    internal class FunctionGeneratorMenuList : PathSettingsDatabaseEditor
    {
        private int nRacks;
        private int nSlotsPerRack;

        public FunctionGeneratorMenuList()
        {
            // The layout is read once here, so later Options changes do not reach an existing
            // instance.
            InitRackLayout();
        }

        public int NRacks{ get => nRacks; private set => nRacks = value; }

        public int NSlotsPerRack{ get => nSlotsPerRack; private set => nSlotsPerRack = value; }

        /// <summary>
        /// If neither family flag is set, both counts stay 0 and every rack node is empty. If both
        /// are set, the broadcast values win because they are checked second.
        /// </summary>
        private void InitRackLayout()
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

        public MenuListNode GetFunctionGeneratorBranch()
        {
            MenuListNode fxNode = IncreaseAssembly("FX Slot Select");

            // Go to the rack on console
            for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.PerRack);
                 rack <= AssignerRegularityHelper.Max(AssignerRegularity.PerRack);
                 rack++)
            {
                // The rack loop bounds come from the PerRack regularity range, not from NRacks.
                MenuListNode rackNode = IncreaseAssembly("Rack " + rack);

                for (int slot = 1; slot <= NSlotsPerRack; slot++)
                {
                    // Slot numbers interleave across racks. With NRacks 6, rack 2 slot 3 gives 2 +
                    // 6 * 2 = 14, so rack 2's slots are 2, 8, 14 and so on.
                    int slotToBring = rack + NRacks * (slot - 1);
                    rackNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + slot, "GoToEffectRacksAndSelectSlot",
                                                                                           AssignerRegularity.PerRackSlot, slotToBring, 0, AssignerFunctionLocation.FrontPanel, false,
                                                                                           "Rack " + rack, null, null)));
                }
                fxNode.AddChild(rackNode);
            }

            return fxNode;
        }
    }
}
