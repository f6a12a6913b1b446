/*
 * Builds a two-level "FX Slot Select" menu with one node per signal-processing rack, each holding
 * one soft-key item per slot. The rack and slot counts are set once in the constructor from the
 * console family flags. SaveControl builds a new tree on every call, with no caching or locking.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    // Builds the FX slot selection menu tree.
    internal class TextFileDictionaryActivityService : DriveActivityService
    {
        /// <summary>
        /// Both counts stay 0 when neither family flag is set, which leaves every rack node with no
        /// slot items.
        /// </summary>
        private int nRacks;
        private int nSlotsPerRack;

        // ------------------------------ Ctor -------------------------------

        /// <summary>
        /// Constructor
        /// </summary>
        public TextFileDictionaryActivityService()
        {
            InitFamilyConfiguration();
        }

        // ------------------------------ Properties ------------------------------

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

        // ------------------------------ Methods ------------------------------

        // Set the configuration for this console family
        private void InitFamilyConfiguration()
        {
            if (Options.Options.IsLiveFamily)
            {
                NRacks = 6;
                NSlotsPerRack = 16;
            }
            // This check runs after the live one, so if both flags are true the broadcast values
            // of 8 racks and 12 slots win.
            if (Options.Options.IsBroadcastFamily)
            {
                NRacks = 8;
                NSlotsPerRack = 12;
            }
        }

        // Create an FX selection tree
        public MenuListNode SaveControl()
        {
            MenuListNode rootNode = FormatToolbox("FX Slot Select");
            
            // The rack loop takes its bounds from the SignalProcessing range, not from NRacks.
            for (int rack = AssignerRegularityHelper.Min(AssignerRegularity.SignalProcessing); rack <= AssignerRegularityHelper.Max(AssignerRegularity.SignalProcessing); rack++)
            {
                MenuListNode rackNode = FormatToolbox("Rack " + rack);
                for (int slot = 1; slot <= NSlotsPerRack; slot++)
                {
                    // Slot indices interleave the racks. With NRacks 6, rack 2 slot 3 gives 2 +
                    // 6*2 = 14, while rack 1 slot 1 gives 1 and rack 1 slot 2 gives 7.
                    int slotIndex = rack + NRacks*(slot-1);
                    rackNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem($"Slot {slot}", "GoToEffectRacksAndSelectSlot", AssignerRegularity.Effects, slotIndex, 0, AssignerFunctionLocation.Assignable, false, "Rack "+rack)));
                }
                rootNode.AddChild(rackNode);
            }
            return rootNode;
        }

    }
}
