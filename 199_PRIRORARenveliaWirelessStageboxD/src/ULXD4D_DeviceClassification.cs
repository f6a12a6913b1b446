using System.Collections.Generic;
using SolteRen;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>Device classification for the Renvelia ULXD4D device.</summary>
    // ReSharper disable once InconsistentNaming
    public sealed class ULXD4D_DeviceClassification : RenveliaWirelessDeviceClassification
    {
        /// <summary>Initializes a new instance of the DevClassification class.</summary>
        public ULXD4D_DeviceClassification() : base("ULXD4D") {}

        /// <summary>
        /// The model id Dante discovery matches against; it has to differ from the other models'
        /// ids.
        /// </summary>
        private static readonly Id64 _id = new Id64(new byte[] {0, 0, 0, 0, 0, 0, 0, 0x02});

        public override IEnumerable<Id64> ModelIds
        {
            get
            {
                yield return _id;
            }
        }

        /// <summary>
        /// Name used when no other name is given for the device.
        /// </summary>
        public override string DefaultName => "Renvelia-ULXD4D";
    }
}
