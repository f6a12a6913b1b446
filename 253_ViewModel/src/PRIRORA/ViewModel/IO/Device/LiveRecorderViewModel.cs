/*
 * Presents one live recorder device and hosts a single RecorderViewModel child. Control flows two
 * ways. Requests from the child arrive through IHostsRecorder and become LiveRecorderSettings
 * change requests that set just one value. Settings updates coming in go through UpdateValues,
 * which passes only the values that are present to the child. The constructor must create the
 * child before it applies the first settings.
 */
namespace PRIRORA.ViewModel.IO.Device
{
    using NetworkTypes;

    using NetworkTypes.IODevice;

    using UIFramework;

    public class LiveRecorderViewModel : DeviceViewModelBase, IHostsRecorder
    {
        /// <summary>
        /// Set once in ConstructChildren and cleared to null in Dispose.
        /// </summary>
        private RecorderViewModel _recorder;

        public LiveRecorderViewModel(
            IHostsDevices devicesHost,
            LiveRecorderSettings settings)
            : base(devicesHost, settings)
        {
            // Must come before UpdateValues, which calls Recorder directly. In the other order,
            // any initial settings with a recorder number or rehearse state would throw a
            // NullReferenceException.
            ConstructChildren();
            UpdateValues(settings);
        }

        public string Rate48000BannerImage
        {
            get { return @"Common\Banners\LR64_Banner.png"; }
        }

        public string Rate96000BannerImage
        {
            get { return @"Common\Banners\LR32_Banner.png"; }
        }

        public string Rate48000IconImage
        {
            get { return @"Common\Icons\LR64_icon.png"; }
        }

        public string Rate96000IconImage
        {
            get { return @"Common\Icons\LR32_icon.png"; }
        }

        private void ConstructChildren()
        {
            // Passing this as the host routes the child's requests back through the explicit
            // IHostsRecorder methods below.
            AddChildren(Recorder = new RecorderViewModel(
                this,
                "Not Set"));
        }

        public RecorderViewModel Recorder
        {
            get { return _recorder; }
            private set { _recorder = value; }
        }

        void IHostsRecorder.RequestSetRehearseModeState(bool engage)
        {
            // The new settings carry only RehearseModeEngaged and leave RecorderNumber null, so
            // the update applies just the rehearse state.
            RequestChangeSettings(
                new DeviceIOSettingsValueEventArgs
                {
                    Settings = new LiveRecorderSettings
                    {
                        RehearseModeEngaged = engage
                    }
                });
        }

        void IHostsRecorder.RequestSetRecorderNumber(int recordNumber)
        {
            RequestChangeSettings(
                new DeviceIOSettingsValueEventArgs
                {
                    Settings = new LiveRecorderSettings
                    {
                        RecorderNumber = recordNumber
                    }
                });
        }
        

        internal override bool UpdateValues(DeviceIOSettingsValueEventArgs e)
        {
            // If the base rejects the update, nothing reaches the recorder. If the settings are of
            // another type, the call still returns true without touching it.
            if (!base.UpdateValues(e))
                return false;

            var settings = e.Settings as LiveRecorderSettings;
            if (settings != null)
                UpdateValues(settings);

            return true;
        }

        /// <summary>
        /// Each nullable value is applied only if it has a value. For example, settings with only
        /// RecorderNumber = 3 update the number and keep the current rehearse state. The int and
        /// bool overloads of Recorder.UpdateValues are chosen by the type of the value.
        /// </summary>
        private void UpdateValues(LiveRecorderSettings settings)
        {
            if (settings.RecorderNumber != null)
            {
                Recorder.UpdateValues(settings.RecorderNumber.Value);
            }
            if (settings.RehearseModeEngaged != null)
            {
                Recorder.UpdateValues(settings.RehearseModeEngaged.Value);
            }
        }
        

        protected override void Dispose(bool disposing)
        {
            // The finally block runs base.Dispose even if clearing the child throws.
            try
            {
                if (disposing)
                {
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
