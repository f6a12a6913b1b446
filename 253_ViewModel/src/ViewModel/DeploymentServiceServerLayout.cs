/*
 * Builds the "FX Slot Select" soft-key menu: one branch per effect rack and, under each, one "Slot
 * N" item that sends GoToEffectRacksAndSelectSlot with an interleaved slot id. The rack count and
 * slots per rack are set once in the constructor from the product family options. The number of
 * rack branches comes from the EffectRack regularity range instead.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;
using Options;

namespace ViewModel
{
    /// <summary>
    /// Class which populates list of effects racks and slots
    /// </summary>
    internal class DeploymentServiceServerLayout : TeltanexSerializerServerLayout
    {
        #region Fields

        private int NumberRacks;
        private int NumberHoldersAmongRacks;
        #endregion


        #region Constructor
        public DeploymentServiceServerLayout()
        {
            // When both family flags are set, the broadcast values win because they are assigned
            // second. When neither is set, both sizes stay 0, so every rack branch gets no slots.
            initializeRackSizes();
        }
        #endregion


        public int NRacks
        {
            get { return NumberRacks; }
            private set { NumberRacks = value; }
        }



        public int NSlotsPerRack
        {
            get { return NumberHoldersAmongRacks; }
            private set { NumberHoldersAmongRacks = value; }
        }

        private void initializeRackSizes()
        {
            if (Options.Options.IsLiveFamily)
            {
                NumberRacks = 6;
                NumberHoldersAmongRacks = 16;

            }
            if (Options.Options.IsBroadcastFamily)
            {
                NumberRacks = 8;
                NumberHoldersAmongRacks = 12;
            }

        }


          /// <summary>
          /// Each call builds a new tree. The slot id counts across racks first: with 6 racks, rack
          /// 2 slot 3 gives 2 + 6 * (3 - 1) = 14, and rack 1 slot 2 gives 7.
          /// </summary>
          public SoftKeyFunctionMenuNode RebuildNetwork()
          {
              var menuNode = FormatDialog("FX Slot Select");

              // The rack range comes from AssignerRegularityHelper and not from NumberRacks; only
              // the slot id stride uses NumberRacks.
              for (int rackNumber = AssignerRegularityHelper.Min(AssignerRegularity.EffectRack);
                  rackNumber <= AssignerRegularityHelper.Max(AssignerRegularity.EffectRack); rackNumber++)
              {
                  var rackNode = FormatDialog("Rack " + rackNumber);

                  for (int slotNumber = 1; slotNumber <= NumberHoldersAmongRacks; slotNumber++)
                  {
                      var slotId = rackNumber + (NumberRacks * (slotNumber - 1));
                      rackNode.AddChild(new SoftKeyFunctionMenuNode(
                          new SoftKeyFunctionMenuItem("Slot " + slotNumber,
                          "GoToEffectRacksAndSelectSlot", AssignerRegularity.EffectRackSlot, slotId, 0, AssignerFunctionLocation.EffectRacks, false, "Rack " + rackNumber)));
                  }
                  menuNode.AddChild(rackNode);
              }

            return menuNode;

        }
    }
}
