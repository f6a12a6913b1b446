/*
 * Builds the "FX Slot Select" menu, with one submenu per PathEffectsPortion rack and one soft-key
 * item per slot that calls GoToEffectRacksAndSelectSlot. The rack and slot counts come from
 * product family options read once, at construction. Each item's regular is a display number
 * folded from its rack and slot.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class AddinQueueGroupAttribute : PageInvokerGroupAttribute
    {
        private int nRacks;
        private int nSlotsPerRack;

        public AddinQueueGroupAttribute()
        {
            InitialiseRackSizes();
        }

        public int NRacks
        {
            get { return nRacks; }
            private set { nRacks = value; }
        }

        public int NSlotsPerRack
        {
            get { return nSlotsPerRack; }
            private set { nSlotsPerRack = value; }
        }

        /// <summary>
        /// When both family options are set, the broadcast sizes win because they are applied
        /// second. When neither is set, both counts stay 0 and ToggleConnection adds no slots to
        /// any rack.
        /// </summary>
        private void InitialiseRackSizes()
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

        public MenuListNode ToggleConnection()
        {
            MenuListNode node_ = ExtractAction("FX Slot Select");

            for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.PathEffectsPortion);
                rack <= AssignerRegularityHelper.Max(AssignerRegularity.PathEffectsPortion); ++rack)
            {
                MenuListNode slot_ = ExtractAction("Rack " + rack);
                for (int slot = 1; slot <= NSlotsPerRack; ++slot)
                {
                    // Slots are numbered across racks first: with 6 racks, rack 2 slot 3 gives 2 +
                    // 6 × 2 = 14.
                    int display = rack + NRacks*(slot - 1);
                    slot_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + slot,
                        "GoToEffectRacksAndSelectSlot", AssignerRegularity.WrappedEffects, display, 0,
                        AssignerFunctionLocation.Nav2Ch1Slots9To12, false, "Rack " + rack)));
                }

                node_.AddChild(slot_);
            }

            return node_;
        }
    }
}
