/*
 * Maps an effects rack slot number onto a rack and its slots. Slots are spread across racks in
 * turn, so rack r holds slots r, r + MaxRackIndex, r + 2·MaxRackIndex and so on. The constructor
 * works out the rack index and the slots per rack from the slot number, the rack count and the
 * highest per-rack slot value in AssignerRegularity.PerRackSlot. The two list methods then list
 * that rack's slots or the whole slot range.
 */
namespace PRIRORA.ViewModel.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;

    public struct FXRackInfo
    {
        private int m_rackIndex;

        private int m_maxRackIndex;

        private int m_slotRegular;

        private int m_slotsPerRack;

        public FXRackInfo(int slotRegular, int maxRackIndex)
            : this()
        {
            this.SlotRegular = slotRegular;
            // This gives a 1-based rack index. For example, slot 7 with 4 racks gives ((7 - 1) %
            // 4) + 1 = 3. maxRackIndex must be non-zero, since it is a divisor here and on the
            // next line.
            this.RackIndex = ((slotRegular - 1) % maxRackIndex) + 1;
            this.MaxRackIndex = maxRackIndex;

            // Integer division. For example, a highest slot value of 16 with 4 racks gives 4 slots
            // per rack.
            this.SlotsPerRack = AssignerRegularity.PerRackSlot.Max() / this.MaxRackIndex;
        }

        public int RackIndex
        {
            get
            {
                return this.m_rackIndex;
            }

            set
            {
                this.m_rackIndex = value;
            }
        }

        public int MaxRackIndex
        {
            get
            {
                return this.m_maxRackIndex;
            }

            set
            {
                this.m_maxRackIndex = value;
            }
        }

        public int SlotRegular
        {
            get
            {
                return this.m_slotRegular;
            }

            set
            {
                this.m_slotRegular = value;
            }
        }

        public int SlotsPerRack
        {
            get
            {
                return this.m_slotsPerRack;
            }

            set
            {
                this.m_slotsPerRack = value;
            }
        }

        public List<int> GetSlotListForRack()
        {
            var slotList = new List<int>();
            // A default-constructed struct has MaxRackIndex 0; it gets an empty list and a console
            // message instead of a list of one repeated slot.
            if (this.MaxRackIndex == 0)
            {
                Console.WriteLine(@"GetSlotListForRack: MaxRackIndex is zero!");
                return slotList;
            }

            // Starting at the rack index and stepping by the rack count, rack 3 of 4 with 4 slots
            // per rack gives 3, 7, 11, 15.
            var firstSlotForRack = this.RackIndex;
            for (var index = 0; index < this.SlotsPerRack; ++index)
            {
                slotList.Add(firstSlotForRack);
                firstSlotForRack += this.MaxRackIndex;
            }

            return slotList;
        }

        public List<int> GetSlotListForAllRacks()
        {
            var slotList = new List<int>();
            // Enumerable.Range takes a start and a count, so this yields Max() consecutive numbers
            // beginning at Min().
            slotList.AddRange(Enumerable.Range(AssignerRegularity.PerRackSlot.Min(), AssignerRegularity.PerRackSlot.Max()));

            return slotList;
        }
    }
}
