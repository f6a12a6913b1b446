/*
 * A base for driver factories that stores a Dante classification once from the constructor and
 * reports it, with TDeviceDriver as the device type. Subclasses therefore only supply the
 * classification.
 */
namespace PRIRORA.MixedFormatStageBox.Driver.Construction
{
    using System;

    using PRIRORA.TempestDante.IODevice;

    public abstract class DriverFactory<TDeviceDriver> : PRIRORA.TempestDante.IODevice.Construction.DeviceDriverFactory
    {
        private readonly DanteDeviceClassification danteDeviceClassification;

        protected DriverFactory(DanteDeviceClassification classification)
        {
            this.danteDeviceClassification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => this.danteDeviceClassification;

        public override Type DeviceType => typeof(TDeviceDriver);
    }
}
