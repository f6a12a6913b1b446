/*
 * Base classification that fixes the manufacturer id to one static string for every subclass, so
 * each subclass supplies only its name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    public abstract class PriroraDeviceClassification : DanteDeviceClassification
    {
        protected PriroraDeviceClassification(
            string name)
            : base(name)
        {
        }

        static readonly string ms_manufacturerId = "PRIRORA";

        public override string ManufacturerId
        {
            get { return ms_manufacturerId; }
        }
    }
}
