/*
 * Base for the wireless model classifications; subclasses pass their model name to the constructor
 * and share one manufacturer id.
 */
using SolteRen;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    // ReSharper disable once InconsistentNaming
    public abstract class RenveliaWirelessDeviceClassification : DanteDeviceClassification
    {
        protected RenveliaWirelessDeviceClassification(string name) : base(name) {}

        private static readonly string _manufacturerId = "Renvelia";

        public override string ManufacturerId => _manufacturerId;
    }
}
