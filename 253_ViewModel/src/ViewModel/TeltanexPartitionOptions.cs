using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class TeltanexPartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Number of FX racks a console can have.
        /// </summary>
        private int numRacks = 0;

        /// <summary>
        /// Number of slots each rack can have.
        /// </summary>
        private int numSlotsPerRack = 0;

        /// <summary>
        /// Construct
        /// </summary>
        public TeltanexPartitionOptions()
        {
            InitialiseRackDefaults();
        }

        /// <summary>
        /// Number of racks.
        /// </summary>
        public int NRacks
        {
            get { return numRacks; }
            private set { numRacks = value; }
        }

        /// <summary>
        /// Number of slots per rack.
        /// </summary>
        public int NSlotsPerRack
        {
            get { return numSlotsPerRack; }
            private set { numSlotsPerRack = value; }
        }

        /// <summary>
        /// Initialise defaults for racks
        /// </summary>
        private void InitialiseRackDefaults()
        {
            // These checks are not exclusive. If both families are set, the broadcast values win.
            // If neither is set, both counts stay 0.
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

        /// <summary>
        /// Get menu view for FX selection
        /// </summary>
        /// <returns>Menu view</returns>
        public MenuListNode PrintEditor()
        {
            MenuListNode fxSlotSelect = DisposeAssembly("FX Slot Select");

            // Add all the racks and slots
            for (int j = AssignerRegularityHelper.Min(AssignerRegularity.RouterInstance); j <= AssignerRegularityHelper.Max(AssignerRegularity.RouterInstance); ++j)
            {
                var rack = DisposeAssembly("Rack " + j);

                // When NSlotsPerRack is 0, each rack submenu is created with no slots.
                for (int i = 1; i <= NSlotsPerRack; ++i)
                {
                    // Slots are interleaved across racks. For example, with 6 racks, rack 2 slot 3
                    // gives 2 + 6 * 2 = 14.
                    var slot = j + NRacks * (i - 1);

                    rack.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Slot " + i, "GoToEffectRacksAndSelectSlot", AssignerRegularity.AllRouterInstances, slot, 0, AssignerFunctionLocation.Event, StoreLocation: "Rack " + j)));
                }

                fxSlotSelect.AddChild(rack);
            }

            return fxSlotSelect;
        }
    }
}
