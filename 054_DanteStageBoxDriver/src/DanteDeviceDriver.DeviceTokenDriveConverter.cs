/*
 * Generic base for stage box driver factories. It holds the model classification and reports
 * TDriver as the device type. It wraps the host and index passed to CreateDevice in a
 * DeviceDriverConstructionArgs and passes that to the subclass's CreateDriver. Both properties and
 * CreateDevice are sealed, so subclasses only choose how the driver is built.
 */
using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class StageBoxDriverFactory<TDriver>
        : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;


        protected StageBoxDriverFactory(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }


        public sealed override DanteDeviceClassification DeviceClassification
        {
            get
            {
                return classification;
            }
        }

        public sealed override System.Type DeviceType
        {
            get
            {
                return typeof(TDriver);
            }
        }


        protected sealed override DeviceDriverBase CreateDevice(IHostsDevices host, System.UInt16 indexOnHost)
        {
            return CreateDriver(new DeviceDriverConstructionArgs(host, indexOnHost));
        }


        /// <summary>
        /// Subclasses construct their concrete driver from the bundled arguments and must not
        /// return null.
        /// </summary>
        [NotNull]
        protected abstract DeviceDriverBase CreateDriver([NotNull] DeviceDriverConstructionArgs args);
    }
}
