/*
 * Builds an "FX Slot Select" tree with one branch per effects rack and one soft-key item per slot
 * in each rack. The constructor sets the rack and slot counts once, from the product family flags.
 * LoadActivity uses those counts to turn each (rack, slot) pair into a single slot number. Each
 * call to LoadActivity builds a fresh tree.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists;
using Options;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal class MenuItemSerializerBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Backing field for NRacks.
        /// </summary>
        private int _cancelID;
        /// <summary>
        /// Backing field for NSlotsPerRack.
        /// </summary>
        private int _firstGenerator;
        public MenuItemSerializerBuilderType() : base()
        {
            InsertSymbol();
            
        }
        public int NRacks { get {return _cancelID;} private set {_cancelID = value;} }
        public int NSlotsPerRack { get {return _firstGenerator;} private set {_firstGenerator = value;} }
        /// <summary>
        /// If neither family flag is set, both counts stay 0 and every rack branch comes out empty.
        /// If both flags are set, the broadcast values win because they are assigned last.
        /// </summary>
        private void InsertSymbol()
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
        public MenuListNode LoadActivity()
        {
            var fx_Slot_Select = SortCondition("FX Slot Select");
            // The number of rack branches comes from the helper's FxRack bounds, not from NRacks;
            // NRacks is used only in the slot formula.
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.FxRack); i <= AssignerRegularityHelper.Max(AssignerRegularity.FxRack); i++)
            {
                var rackI = SortCondition("Rack " + i);
                for(int j = 1; j <= NSlotsPerRack; j++)
                {
                    // Slot numbers interleave across racks; with 6 racks, rack 2 slot 3 gives 2 +
                    // 6 * 2 = 14, and rack 3 slot 1 gives 3.
                    int slot = i + NRacks*(j - 1);
                    rackI.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + j, "GoToEffectRacksAndSelectSlot", AssignerRegularity.FxSlotSelect, slot, 0, AssignerFunctionLocation.Soft, false, "Rack " + i)));
                }
                fx_Slot_Select.AddChild(rackI);
            }
            return fx_Slot_Select;
        }
    }
}
