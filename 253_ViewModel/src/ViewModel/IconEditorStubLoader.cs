/*
 * Builds an "FX Slot Select" tree with one branch per FX engine rack and one
 * GoToEffectRacksAndSelectSlot item per slot. The slot count and the regular stride come from a
 * rack layout that is chosen from the platform family option at construction.
 */
using System.Linq;

using Options;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    class IconEditorStubLoader : ClientLayoutStubLoader
    {

        private int nRacks;
        public int NRacks { get { return nRacks; } private set { nRacks = value; } }
        private int nSlotsPerRack;
        public int NSlotsPerRack { get { return nSlotsPerRack; } private set { nSlotsPerRack = value; } }

        public IconEditorStubLoader()
            : base()
        {
            InitializeRackLayout();
        }

        private void InitializeRackLayout()
        {
            if (Options.Options.IsLiveFamily)
            {
                // We assume that Live-family platforms have six racks
                NRacks = 6;
                // We assume that Live-family platforms have sixteen slots per rack
                NSlotsPerRack = 16;
            }
            // Checked after the Live case, so if both flags are set the Broadcast values win; if
            // neither is set, both values stay 0 and every rack branch is left empty.
            if (Options.Options.IsBroadcastFamily)
            {
                // We assume that Broadcast-family platforms have eight racks
                NRacks = 8;
                // We assume that Broadcast-family platforms have twelve slots per rack
                NSlotsPerRack = 12;
            }
        }

        public MenuListNode ResolveDirectory()
        {
            var treeview = ViewModel.ClientLayoutStubLoader.AllocateCommand("FX Slot Select");

            // Racks run over the FX engine regular range, which is not tied to NRacks.
            for (var rack = AssignerRegularityHelper.Min(AssignerRegularity.assignerRegularityFxEngine); 
                rack <= AssignerRegularityHelper.Max(AssignerRegularity.assignerRegularityFxEngine); 
                rack++)
            {
                var rackBranch = ViewModel.ClientLayoutStubLoader.AllocateCommand("Rack " + rack);

                for (var slot = 1; slot <= NSlotsPerRack; slot++)
                {
                    // Slot regulars interleave racks: with the Live layout of 6 racks, rack 2 slot
                    // 3 gives 2 + 6 × 2 = 14, and rack 2 slot 1 gives 2.
                    var regular = rack + NRacks * (slot - 1);
                    var slotItem = new MiscAssignerArgs.SoftKeyFunctionMenuItem("Slot " + slot, "GoToEffectRacksAndSelectSlot",
                        AssignerRegularity.assignerRegularityFxSlot, regular, 0,
                        AssignerFunctionLocation.assignerFunctionLocFxRack, false, "Rack "+rack, "");
                    rackBranch.AddChild(new FunctionMenuListNode(slotItem));
                }

                treeview.AddChild(rackBranch);
            }

            return treeview;
        }
    }
}
