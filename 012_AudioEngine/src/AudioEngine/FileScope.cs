/*
 * Holds the two AssemblyAttribute entries of one Blacklight port, one for each ImageCollection
 * value, and applies the same action to both. PublishSelection passes a device status to each
 * through CloseBookmark, and UncheckStream calls ConnectDatabase on each. The port index is fixed
 * at construction and passed to both entries.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal class FileScope
    {
        internal AssemblyAttribute[] cancelAvailable;

        private int blacklightPortIndex;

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

        public FileScope(int blacklightPortIndex)
        {
            BlacklightPortIndex = blacklightPortIndex;
            // Entry 0 uses parentUri (1) and entry 1 uses cancelAvailable (2); both loops visit
            // them in that order.
            cancelAvailable = new AssemblyAttribute[2]
            {
                new AssemblyAttribute(BlacklightPortIndex, ImageCollection.parentUri),
                new AssemblyAttribute(BlacklightPortIndex, ImageCollection.cancelAvailable)
            };
        }

        public void PublishSelection(BlacklightDeviceStatus status)
        {
            AssemblyAttribute[] array = cancelAvailable;
            foreach (AssemblyAttribute assemblyAttribute in array)
            {
                assemblyAttribute.CloseBookmark(status);
            }
        }

        internal void UncheckStream()
        {
            AssemblyAttribute[] array = cancelAvailable;
            foreach (AssemblyAttribute assemblyAttribute in array)
            {
                assemblyAttribute.ConnectDatabase();
            }
        }

        internal enum ImageCollection
        {
            parentUri = 1,
            cancelAvailable = 2
        }
    }
}
