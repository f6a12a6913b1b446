/*
 * Extends the shared device view model with two extra children, a recorder that receives this
 * instance as its host and its recorder settings, and exposes fixed relative image paths for a
 * 48000 and a 96000 rate.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ViewModel.IO.Device
{
    public class GenericMadiDeviceViewModel : DeviceViewModelBase, IHostsRecorder
    {
        public GenericMadiDeviceViewModel(IHostsDevices devicesHost, GenericMadiDeviceSettings settings)
            : base(devicesHost, settings)
        {
            // These children exist only after the base constructor, including its ApplySettings
            // call, has finished.
            base.AddChildren(this.Recorder = new RecorderViewModel(this), this.RecorderSettings = new RecorderSettingsViewModel());
        }

        /// <summary>
        /// Constant paths with backslash separators; none of the four depends on the device
        /// settings.
        /// </summary>
        public string Rate48000BannerImage
        {
            get
            {
                return "Common\\Banners\\Generic-MADI-64-ban.png";
            }
        }

        public string Rate96000BannerImage
        {
            get
            {
                return "Common\\Banners\\Generic-MADI-32-ban.png";
            }
        }

        public string Rate48000IconImage
        {
            get
            {
                return "Common\\Icons\\Generic-MADI-64.png";
            }
        }

        public string Rate96000IconImage
        {
            get
            {
                return "Common\\Icons\\Generic-MADI-32.png";
            }
        }
        private RecorderViewModel m_recorder;
        public RecorderViewModel Recorder
        {
            get { return this.m_recorder; }
            private set { this.m_recorder = value; }
        }

        private RecorderSettingsViewModel m_recorderSettings;
        public RecorderSettingsViewModel RecorderSettings
        {
            get { return this.m_recorderSettings; }
            private set { this.m_recorderSettings = value; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Goes through the private setter; the finally block still runs base.Dispose
                    // if this throws.
                    Recorder = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
