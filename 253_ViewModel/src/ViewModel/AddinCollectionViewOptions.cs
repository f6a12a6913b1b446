/*
 * Builds the effects-slot selection menu: a top "FX Slot Select" node with one "Rack n" branch for
 * each Insert regular from its minimum to its maximum, each branch holding one soft-key entry per
 * slot. The constructor sets the rack count and slots per rack once from the product-family flags,
 * and UpdateBitmap reads them to number the slots. If neither family flag is set, both counts stay
 * 0 and every rack branch is empty.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.NavigationInterface;
using PRIRORA.UtilsLib;

using Options;

namespace ViewModel
{
    class AddinCollectionViewOptions : XmlFileViewOptions
    {
        int nRacks;
        int nSlots;
        public AddinCollectionViewOptions()
        {
            InitialiseRackLayout();
        }

        public int NRacks
        {
            get { return nRacks; }
            private set { nRacks = value; }
        }

        public int NSlotsPerRack
        {
            get { return nSlots; }
            private set { nSlots = value; }
        }

        /// <summary>
        /// The two checks are independent, so if both family flags are true the broadcast values (8
        /// racks, 12 slots) win because they are applied second.
        /// </summary>
        void InitialiseRackLayout()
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


        public MenuListNode UpdateBitmap()
        {
            var top = SaveClient("FX Slot Select");
            // The rack loop runs over the Insert regularity's range, while NRacks is used only in
            // the slot-number formula below.
            for (var i = AssignerRegularity.Insert.Min(); i <= AssignerRegularity.Insert.Max(); ++i)
            {
                var branch = SaveClient("Rack " + i);
                for (var j = 1; j <= NSlotsPerRack; ++j)
                {
                    // Slot numbers interleave across racks: with 6 racks, rack 2 slot 3 gives 2 +
                    // 6 × 2 = 14, and rack 1 slot 1 gives 1.
                    var item = i + NRacks * (j - 1);
                    branch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Slot " + j,
                        "GoToEffectRacksAndSelectSlot",
                        AssignerRegularity.EffectSlot, item, 0, AssignerFunctionLocation.Unit1, false, "Rack " + i)));
                }
                top.AddChild(branch);
            }
            return top;
        }
    }
}
