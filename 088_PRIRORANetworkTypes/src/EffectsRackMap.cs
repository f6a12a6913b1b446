/*
 * Converts between a flat rack slot number and a (rack, rack element) pair, all 1-based, using
 * AssignerRegularityHelper.Max for the rack count and the total slot count. Slots are interleaved:
 * consecutive slot numbers step through the racks first, so one rack's slots lie a whole rack
 * count apart.
 */
#region Using Directives
using System.Collections;
using System.Collections.Generic;
#endregion

namespace PRIRORA.NetworkTypes
{
    #region Class Declaration

    public static class EffectsRackMap
    {
        #region Non-constant Static Data
        #endregion

        #region Constant & Readonly Class Data
        #endregion

        #region Volatile Class Data
        #endregion

        #region Properties

        public static int MinRackElement
        {
            get { return 1; }
        }

        public static int MaxRackElement
        {
            // Integer division of the total slot count by the rack count, so any remainder is
            // dropped.
            get { return AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot) / AssignerRegularityHelper.Max(AssignerRegularity.PerRack); }
        }
        
        public static AssignerRegularity RackSlotRegularity
        {
            get { return AssignerRegularity.PerRackSlot; }
        }
        #endregion

        #region Public methods

        public static int GetRackSlot(int rack, int rackElement)
        {
            // With a rack count of 4, rack 2 element 3 gives 2 + (3 - 1) * 4 = 10.
            return rack + (rackElement - MinRackElement) * AssignerRegularityHelper.Max(AssignerRegularity.PerRack);
        }

        public static void GetRackAndRackElement(int rackSlot, out int rack, out int rackElement)
        {
            // Inverse of GetRackSlot: slot 10 with a rack count of 4 gives rack (9 % 4) + 1 = 2
            // and element (9 / 4) + 1 = 3.
            rack = ((rackSlot - 1) % AssignerRegularityHelper.Max(AssignerRegularity.PerRack)) + 1;
            rackElement = ((rackSlot - 1) / AssignerRegularityHelper.Max(AssignerRegularity.PerRack)) + 1;
        }
        
        public static IEnumerable<int> GetRackSlots(int rack)
        {
            // Starts at the rack's own number and steps by the rack count up to the total slot
            // count, so the rack's slots come out in element order.
            for (int rackSlot = rack; rackSlot <= AssignerRegularityHelper.Max(AssignerRegularity.PerRackSlot); rackSlot += AssignerRegularityHelper.Max(AssignerRegularity.PerRack))
            {
                yield return rackSlot;
            }
        }
        #endregion

        #region Construction & Initialisation
        #endregion

        # region Event Handling
        # endregion
    }


    #endregion
}
