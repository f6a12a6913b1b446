/*
 * Defines a seven-bit flag set and FormList, whose constructor creates one text display function
 * per rack slot, each showing that slot's two-digit position within its rack.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Bit flags.
    /// </summary>
    [System.Flags]
    public enum StubManager
    {
        /// <summary>
        /// Members are distinct bits 1 through 64, so combinations range from 0 to 127.
        /// </summary>
        childHandler = 1 << 0,
        sessionPosition = 1 << 1,
        idInstance = 1 << 2,
        userDataAvailable = 1 << 3,
        containerInstance = 1 << 4,
        nameHandle = 1 << 5,
        firstVersion = 1 << 6
    }

    public class FormList
    {
        private static bool initialized = false;

        public FormList()
        {
            initialized = true;
            const string prefix = "FXSlots";
            CreateRackElements(prefix);
        }
        private static readonly AssignerRegularity fxSlotRegularity = AssignerRegularity.PerRackSlot;

        private void CreateRackElements(string prefix)
        {
            foreach (int con in AssignerRegularityHelper.AllRegulars(fxSlotRegularity))
            {
                int rack, rackPosition;
                EffectsRackMap.GetRackAndRackElement(con, out rack, out rackPosition);

                // The {0:00} format zero-pads, so rack position 3 shows as 03; all slots share one
                // name and are told apart by their regular.
                new StringDisplayAssignerFunction(prefix + ".RackElement", fxSlotRegularity, con, 0,
                                                  new TextValueEventArgs(string.Format("{0:00}", rackPosition)));
            }
        }
    }
}
