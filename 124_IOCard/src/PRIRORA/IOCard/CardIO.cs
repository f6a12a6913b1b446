/*
 * Binds one card channel to the DeviceIO it was built over. The constructor attaches the channel's
 * device parameters to that IO, so deviceIO must not be null. Subclasses expose TSettings and call
 * SettingChanged to forward changes as SettingsEventArgs. The channel owns the IO: Dispose
 * disposes it and clears the reference.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
    public abstract class CardIO<TSettings> : HardwareObject
    {
        private DeviceIO deviceIO;
        private int indexOnCard;

        protected CardIO(int indexOnCard, DeviceIO deviceIO, DeviceParameter[] deviceParameters)
        {
            this.IndexOnCard = indexOnCard;
            this.deviceIO = deviceIO;
            deviceIO.AttachParameters(deviceParameters);
        }

        public int IndexOnCard
        {
            get
            {
                return this.indexOnCard;
            }
            set
            {
                this.indexOnCard = value;
            }
        }

        public DeviceIO DeviceIO
        {
            get
            {
                return this.deviceIO;
            }
        }

        public abstract TSettings Settings { get; }

        protected void SettingChanged(TSettings settings)
        {
            var dio = this.deviceIO;
            // After Dispose the reference is null, so later setting changes are dropped without
            // notice.
            if (dio != null) dio.OnSettingsChanged(new SettingsEventArgs { Settings = settings });
        }

        public abstract bool ApplySettings(TSettings settings);

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var dio = this.deviceIO;
                    if (dio != null)
                    {
                        dio.Dispose();
                        this.deviceIO = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
