/*
 * Main-section output source for main 1 or 2, named "Main N". Its output slot comes from
 * BitmapInfo.DisposeDrive keyed by that number. Slot-change events from the matching BitmapInfo
 * event are forwarded to PrintPane.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ServerFactory : QueueSerializer
    {
        private readonly BitmapInfo managerCache;
        private readonly int childCaption;
        private readonly string optionsInstance;

        public ServerFactory(int lockCache, BitmapInfo lastLog) : base(MonitorSectionFormatCategory.Main)
        {
            optionsInstance = "Main " + lockCache;
            childCaption = lockCache;
            managerCache = lastLog;
            // Only 1 and 2 subscribe to a change event. Any other number asserts, and the object
            // is still built but receives no slot-change notifications.
            switch (lockCache)
            {
                case 1:
                    lastLog.valuesListAndreasonCount +=  ListTextFile;
                    break;
                case 2:
                    lastLog.firstColorAndreasonCount += ListTextFile;
                    break;
                default:
                    PriroraAssert.Assert(false, "MonitorSectionMainOutputSource given invalid main section number " + lockCache);
                    break;
            }
        }

        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return managerCache.DisposeDrive(childCaption, out outputSlot, leg);
        }

        public override string RouteName => optionsInstance;

        /// <summary>
        /// Drops the sender and passes the slot event arguments on.
        /// </summary>
        private void ListTextFile(object lockCache, DspSlotEventArgs lastLog)
        {
            this.PrintPane(lastLog);
        }
    }
}
