/*
 * Forwards brightness values to a callback supplied by the caller. Display passes
 * RealValueEventArgs values on as doubles and drops any other type or null, while Prepare does
 * nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class ImageAttributeStubLoader : AssignerControl
    {
        public delegate void DeviceTypeStubLoader(double brightness);
        private readonly DeviceTypeStubLoader timerCache;

        /// <summary>
        /// The callback is the first argument, and the other four go to the base constructor in
        /// order.
        /// </summary>
        public ImageAttributeStubLoader(DeviceTypeStubLoader urlList, string cancelInitialized, AssignerRegularity parentVersion, int childUrl, int userDataID)
            : base(cancelInitialized, parentVersion, childUrl, userDataID)
        {
            timerCache = urlList;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            var value = e as RealValueEventArgs;
            if (value != null)
            {
                timerCache(value.RealValue);
            }
        }
    }
}
