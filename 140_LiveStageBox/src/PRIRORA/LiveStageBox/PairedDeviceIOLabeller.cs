using PRIRORA.IODevice;

namespace PRIRORA.LiveStageBox
{
    /// <summary>Labelling which counts only odd numbers</summary>
    public class PairedDeviceIOLabeller : ILabelsDeviceIO
    {
        /// <summary>
        /// Returns labels from sequence 1/2, 3/4, 5/6, ...
        /// </summary>
        public string GetTitle(int ioIndex)
        {
            // The index counts from 1, so 1 gives "1/2" and 3 gives "5/6". An index of 0 gives
            // "-1/0".
            int num1 = (ioIndex * 2);
            return (num1 - 1).ToString() + '/' + num1.ToString();
        }
    }
}
