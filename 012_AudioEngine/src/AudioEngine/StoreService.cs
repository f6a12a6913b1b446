/*
 * Groups the two 051 card slot trackers of one Blacklight port. Each device status and each reset
 * is forwarded to both of them, in slot order.
 */
using PRIRORA.Blacklight;


namespace AudioEngine
{
    /// <summary>
    /// Manages the two external 051 card slots on one Blacklight port.
    /// </summary>
    internal class StoreService
    {
        private int blacklightPortIndex;

        /// <summary>
        /// Index 0 holds slot 1 and index 1 holds slot 2.
        /// </summary>
        internal OptionsLoader[] cardBlacklightDevices;


        public StoreService(int blacklightPortIndex)
        {
            BlacklightPortIndex = blacklightPortIndex;
            cardBlacklightDevices = new[]
            {
                new OptionsLoader(BlacklightPortIndex, MenuDesigner.HwSlot1),
                new OptionsLoader(BlacklightPortIndex, MenuDesigner.HwSlot2)
            };
        }

        public int BlacklightPortIndex
        {
            get
            {
                return blacklightPortIndex;
            }
            private set
            {
                blacklightPortIndex = value;
            }
        }

        public void EnableQueue(BlacklightDeviceStatus statusIn)
        {
            foreach (OptionsLoader fw in cardBlacklightDevices)
            {
                fw.ExtractBuilder(statusIn);
            }
        }

        internal void InsertXmlFile()
        {
            foreach (OptionsLoader cardUpdate in cardBlacklightDevices)
            {
                cardUpdate.TestEmulator();
            }
        }


        /// <summary>
        /// Numbering starts at 1, so slot 2 is 2. The slot's display and update functions cast
        /// these values to int and pass them as an ID argument.
        /// </summary>
        internal enum MenuDesigner
        {
            HwSlot1 = 1,
            HwSlot2
        }
    }
}
