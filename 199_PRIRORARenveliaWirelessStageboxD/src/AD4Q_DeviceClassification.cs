using System.Collections.Generic;
using PRIRORA.RenveliaWirelessStagebox.Driver;
using SolteRen;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>
    /// Class that identifies a version of a Renvelia AD4Q device driver
    /// </summary>
    public sealed class AD4Q_DeviceClassification : RenveliaWirelessDeviceClassification
    {
        /// <summary>
        /// The model ID is an opaque eight-byte token; it must differ from every other
        /// classification's ID or device matching becomes ambiguous.
        /// </summary>
        static private readonly Id64 nameToken = new Id64(new byte[] { 0, 0, 0, 0, 0, 0, 0, 12 });

        /// <summary>
        /// Construct instance of the classification
        /// </summary>
        public AD4Q_DeviceClassification() : base("AD4Q") { }

        /// <summary>
        /// Return ID for the model that this class represents
        /// </summary>
        public override IEnumerable<Id64> ModelIds
        {
            // Exactly one model ID is yielded, so only devices reporting this token are classified
            // as this model.
            get { yield return nameToken; }
        }

        /// <summary>
        /// Get the default name for the model
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "Renvelia-AD4Q";
            }
        }
    }
}
