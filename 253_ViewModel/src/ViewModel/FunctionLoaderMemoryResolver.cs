/*
 * Sizes effect racks from product-family options, then builds an "FX Slot Select" tree with one
 * node per Regular23 rack and one item per slot in that rack. The constructor sets NRacks and
 * NSlotsPerRack, and SortOptions uses both to number the target of each slot.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class FunctionLoaderMemoryResolver : MenuItemAttributeMemoryResolver
    {
        private int nRacks;

        private int nSlotsPerRack;

        public FunctionLoaderMemoryResolver()
        {
            InitialiseRackSizes();
        }


        public int NRacks
        {
            get { return nRacks; }
            private set
            {
                nRacks = value;
            }
        }


        public int NSlotsPerRack
        {
            get { return nSlotsPerRack; }
            private set
            {
                nSlotsPerRack = value;
            }
        }


        private void InitialiseRackSizes()
        {
            // The two checks are not exclusive. If both family flags are set, the broadcast sizes
            // win; if neither is set, both values stay 0 and SortOptions adds rack nodes with no
            // slots.
            if ( Options.Options.IsLiveFamily)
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


        public MenuListNode SortOptions()
        {
            MenuListNode effectSlots = DisposeBitmap("FX Slot Select");

            for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.Regular23); rack <= AssignerRegularityHelper.Max(AssignerRegularity.Regular23); rack++)
            {
                MenuListNode rackNode = DisposeBitmap("Rack " + rack);

                for (int slot = 1; slot <= NSlotsPerRack; slot++)
                {
                    // Slot ids count across racks first. With NRacks 6, rack 2 slot 3 gives 2 + 6
                    // * 2 = 14.
                    int id = rack + (NRacks * (slot - 1));
                    rackNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + slot, "GoToEffectRacksAndSelectSlot", AssignerRegularity.Regular27, id, 0, AssignerFunctionLocation.Gui, false, "Rack " + rack)));
                }

                effectSlots.AddChild(rackNode);
            }

            return effectSlots;
        }
    }
}
